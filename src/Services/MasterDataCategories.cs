namespace Greyhound.Mcp.Services;

/// <summary>
/// Default resolution of validity categories ("Gültigkeiten") for create operations across
/// all master data types — single place for the rule instead of one private copy per type.
/// Update operations don't use this: when no categories are passed they stay unchanged.
/// </summary>
public static class MasterDataCategories
{
    /// <summary>
    /// Matched case-insensitively. SingleOrDefault throws if several available categories share
    /// this name. If none has it, ResolveOrDefault returns null.
    /// </summary>
    private const string DefaultCategory = "Alle Mitarbeiter";

    /// <summary>
    /// Resolves the requested categories; when none are given, falls back to the default category
    /// if it is available, otherwise to null.
    /// </summary>
    public static long[]? ResolveOrDefault(
        IReadOnlyList<object?>? requested,
        IReadOnlyList<AssignmentDefinition> available) =>
        requested is { Count: > 0 }
            ? requested.Select(value => MasterDataReferences.Resolve(value, available, "Kategorie")).ToArray()
            : available.SingleOrDefault(category =>
                string.Equals(category.Name, DefaultCategory, StringComparison.OrdinalIgnoreCase)) is
                { } fallback
                ? [fallback.Id]
                : null;

    /// <summary>Required: no default here, callers must pass visibility explicitly.</summary>
    public static long[] ResolveRequired(
        IReadOnlyList<object?> requested,
        IReadOnlyList<AssignmentDefinition> available) =>
        requested.Count > 0
            ? MasterDataReferences.ResolveAll(requested, available, "Kategorie")
            : throw new ArgumentException(
                "categories darf nicht leer sein — ohne Sichtbarkeits-Kategorie sieht niemand den Eintrag.");
}
