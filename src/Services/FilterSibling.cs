namespace Greyhound.Mcp.Services
{
    /// <summary>
    /// Ein Filter unter denselben Geschwistern, so weit die Rangfolge ihn zeigt.
    /// </summary>
    /// <param name="Id">Kennung des Filters.</param>
    /// <param name="Order">Rang des Filters; kleiner heisst höher.</param>
    /// <param name="Name">Name des Filters.</param>
    public sealed record FilterSibling(long Id, long Order, string? Name = null);

    /// <summary>
    /// Wo ein Filter unter seinen Geschwistern stehen soll: reine
    /// Berechnung über die Rangfolge, ohne Datenbank.
    /// </summary>
    public static class FilterOrdering
    {
        /// <summary>
        /// Die Platzierungen aus dem <c>position</c>-Parameter der MCP-Tools.
        /// </summary>
        private static readonly string[] Placements = ["first", "last", "before", "after"];

        /// <summary>
        /// Stellt fest, wo der Filter <paramref name="id"/> zu seinen
        /// <paramref name="siblings"/> stehen soll, als Einfügeindex: der Filter
        /// landet bei der Rangfolge an dieser Stelle (<c>siblings.Count</c>
        /// meint am Ende).
        /// </summary>
        public static int TargetIndex(
            IReadOnlyList<FilterSibling> siblings, long id, FilterPosition position, long? referenceId)
        {
            // Indices count only the other siblings, so the filter is never its own reference and
            // its old slot does not shift the count.
            var others = siblings.Where(sibling => sibling.Id != id).Select(sibling => sibling.Id).ToList();
            // Matching ignores case and surrounding spaces, and yields the lower-case spelling
            // from Placements that the checks below compare against.
            var placement = Placements.FirstOrDefault(name =>
                string.Equals(name, position.Placement.Trim(), StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException(
                    $"position: unbekannter Wert '{position.Placement}'. "
                    + "Erlaubt: first, last, {before: Filter}, {after: Filter}.");

            if (placement == "first")
            {
                return 0;
            }

            if (placement == "last")
            {
                return others.Count;
            }

            // A missing reference, the filter itself, or one outside this level all give -1 and
            // the same error. Example: moving A after C among A, B, C: others are B, C; C is at 1;
            // the result is 2.
            var index = referenceId is null ? -1 : others.IndexOf(referenceId.Value);
            if (index < 0)
            {
                throw new ArgumentException(
                    $"position.{placement}: Der Filter muss ein anderer Filter unter demselben übergeordneten Filter sein.");
            }

            return placement == "before" ? index : index + 1;
        }

        /// <summary>
        /// Der Rang des Filters, der an Stelle <paramref name="targetIndex"/>
        /// steht, oder null wenn der Filter <paramref name="id"/> bereits dort steht.
        /// </summary>
        public static long? OrderFor(
            IReadOnlyList<FilterSibling> siblings, long id, int targetIndex)
        {
            // targetIndex counts without the filter, so on the full list it picks the sibling
            // whose rank the filter takes. Math.Min keeps an end index inside the list. Example:
            // A(1), B(2), C(3); A after B gives 1, which is B, rank 2.
            var neighbour = siblings[Math.Min(targetIndex, siblings.Count - 1)];
            // Null means the filter already holds that slot.
            return neighbour.Id == id ? null : neighbour.Order;
        }

        /// <summary>Stellung des Filters <paramref name="id"/> unter seinen <paramref name="siblings"/>; -1 wenn er nicht darunter ist.</summary>
        public static int IndexOf(IReadOnlyList<FilterSibling> siblings, long id) =>
            siblings.Select(sibling => sibling.Id).ToList().IndexOf(id);

        /// <summary>
        /// Die Stellung des Filters <paramref name="id"/> für die Antwort: mit
        /// seinem Platz unter allen Geschwistern und je einem unmittelbaren
        /// Nachbarn samt Kennung und Name.
        /// </summary>
        public static object? Describe(IReadOnlyList<FilterSibling> siblings, long id)
        {
            var index = IndexOf(siblings, id);
            // Position is one-based. Before and After are null at either end.
            return index < 0
                ? null
                : new
                {
                    Position = index + 1,
                    Of = siblings.Count,
                    Before = index > 0 ? Neighbour(siblings[index - 1]) : null,
                    After = index < siblings.Count - 1 ? Neighbour(siblings[index + 1]) : null,
                };
        }

        private static object Neighbour(FilterSibling sibling) =>
            new { Id = sibling.Id, Name = sibling.Name };
    }
}
