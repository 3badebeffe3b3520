using System.Text.Json;

namespace Greyhound.Mcp.Services;

/// <summary>
/// One entry of a master-data assignment list.
/// </summary>
/// <remarks>
/// The same shape is used for every list, so one resolver covers every master-data reference.
/// </remarks>
public sealed record AssignmentDefinition(
    long Id,
    string Name,
    string? Path = null,
    long? ParentRef = null,
    long? Code = null);

/// <summary>
/// Resolves caller-facing master-data references to the numeric identifiers the backend stores.
/// </summary>
/// <remarks>
/// A reference may be given as an identifier, a path or a name, so callers need not know the numeric
/// identifier.
/// </remarks>
public static class MasterDataReferences
{
    /// <summary>
    /// Resolves one reference to a stored identifier.
    /// </summary>
    /// <param name="value">An identifier, a path, or a name as reported by the read tool.</param>
    public static long Resolve(object? value, IReadOnlyList<AssignmentDefinition> entries, string label)
    {
        // Resolution is tried in order: known identifier, then path, then name.
        var text = Text(value);
        // A number that is not a known identifier falls through, so an entry named "42" is still
        // found by name.
        if (long.TryParse(text, out var requested) && entries.Any(entry => entry.Id == requested))
            return requested;

        // Path matching ignores case. If two entries share a path, SingleOrDefault throws instead
        // of choosing one.
        var byPath = entries.SingleOrDefault(entry => string.Equals(entry.Path, text, StringComparison.OrdinalIgnoreCase));
        if (byPath is not null)
            return byPath.Id;

        // Names may repeat across levels, so more than one match is rejected and the caller must
        // give a path or identifier.
        var matches = entries.Where(entry => string.Equals(entry.Name, text, StringComparison.OrdinalIgnoreCase)).ToArray();
        return matches.Length switch
        {
            0 => throw new ArgumentException(label + " '" + text + "' nicht gefunden."),
            1 => matches[0].Id,
            _ => throw new ArgumentException(label + " '" + text + "' ist mehrdeutig. Bitte Pfad oder ID angeben.")
        };
    }

    /// <summary>Resolves a sequence of references, ignoring duplicates.</summary>
    public static long[] ResolveAll(IReadOnlyList<object?> values, IReadOnlyList<AssignmentDefinition> entries, string label) =>
        values.Select(value => Resolve(value, entries, label)).Distinct().ToArray();

    /// <summary>
    /// Resolves a placement reference, where empty or zero means the top of the hierarchy.
    /// </summary>
    public static long? ResolveParent(object? value, IReadOnlyList<AssignmentDefinition> entries, string label) =>
        value is null || IsRootReference(value) ? null : Resolve(value, entries, label);

    /// <summary>Whether a reference means the top of the hierarchy.</summary>
    public static bool IsRootReference(object? parent)
    {
        // Blank, "0" and "none" in any case all mean the top level, and surrounding spaces are
        // ignored.
        var text = Text(parent).Trim();
        return text.Length == 0 || text == "0" || text.Equals("none", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Treats a zero parent reference as no parent, so both mean the same placement.
    /// </summary>
    public static long? NormalizeParent(long? parentRef) => parentRef is null or 0 ? null : parentRef;

    /// <summary>The placement of one entry, with both root spellings collapsed.</summary>
    public static long? ParentOf(AssignmentDefinition entry) => NormalizeParent(entry.ParentRef);

    /// <summary>The direct children of one entry.</summary>
    public static AssignmentDefinition[] ChildrenOf(long id, IReadOnlyList<AssignmentDefinition> entries) =>
        entries.Where(entry => ParentOf(entry) == id).ToArray();

    /// <summary>Other entries on the same level, optionally ignoring one by identifier.</summary>
    public static AssignmentDefinition[] SameLevel(
        IReadOnlyList<AssignmentDefinition> entries,
        string name,
        long? parentRef = null,
        long? excludedId = null) =>
        entries.Where(entry => entry.Id != excludedId && ParentOf(entry) == parentRef &&
            string.Equals(entry.Name, name.Trim(), StringComparison.OrdinalIgnoreCase)).ToArray();

    /// <summary>
    /// Finds the entry a create asked for. Identifiers come from the list rather than from the write
    /// response.
    /// </summary>
    public static long? FindCreated(
        IReadOnlyList<AssignmentDefinition> before,
        IReadOnlyList<AssignmentDefinition> after,
        string name,
        long? parentRef = null) =>
        SameLevel(after, name, parentRef)
            .Where(entry => !before.Any(existing => existing.Id == entry.Id))
            .Select(entry => (long?)entry.Id)
            .SingleOrDefault();

    /// <summary>
    /// Whether one entry is the other or lies below it in the hierarchy.
    /// </summary>
    /// <remarks>
    /// An entry cannot be reparented below itself or one of its own descendants, because that
    /// would leave part of the tree detached.
    /// </remarks>
    public static bool IsDescendant(long candidate, long ancestor, IReadOnlyList<AssignmentDefinition> entries)
    {
        // The walk goes up from candidate, which counts as its own descendant. The seen set stops
        // a parent cycle in the data from looping forever, and an identifier not in the list has
        // no parent, which ends the walk. With 5 under 3 under 1, IsDescendant(5, 1, entries)
        // visits 5, 3, 1 and returns true.
        var seen = new HashSet<long>();
        for (var current = (long?)candidate; current.HasValue && seen.Add(current.Value);
            current = ParentOf(entries.FirstOrDefault(entry => entry.Id == current) ?? new AssignmentDefinition(0, "")))
        {
            if (current == ancestor) return true;
        }

        // The walk reached the top, an unknown identifier or a repeated one.
        return false;
    }

    /// <summary>
    /// Converts a returned backend list into assignment definitions with identifier, name, path, parent and code.
    /// </summary>
    public static AssignmentDefinition[] ToDefinitions(JsonElement value) =>
        [.. ListEntries(value).Select(item => new AssignmentDefinition(
            item.GetProperty("ID").GetInt64(),
            item.TryGetProperty("Name", out var name) ? name.ToString() : "",
            item.TryGetProperty("Path", out var path) ? path.ToString() : null,
            OptionalLong(item, "ParentRef"),
            OptionalLong(item, "Code")))];

    /// <summary>Converts user records to assignment definitions and uses the backend's name priority.</summary>
    public static AssignmentDefinition[] ToUserDefinitions(JsonElement value) =>
        [.. ListEntries(value).Select(item => new AssignmentDefinition(
            item.GetProperty("ID").GetInt64(),
            FirstText(item, "FormattedName", "Username") ?? "",
            FirstText(item, "Username")))];

    /// <summary>
    /// Blank values are skipped, so a whitespace-only FormattedName falls back to Username.
    /// </summary>
    private static string? FirstText(JsonElement item, params string[] properties) =>
        properties.Select(property => item.TryGetProperty(property, out var value) ? value.ToString() : null)
            .FirstOrDefault(text => !string.IsNullOrWhiteSpace(text));

    /// <summary>
    /// This accepts a bare array or an object holding the array under Values, and anything else
    /// yields nothing. Items without an ID are dropped, which the GetProperty("ID") calls in the
    /// converters rely on.
    /// </summary>
    public static IEnumerable<JsonElement> ListEntries(JsonElement value)
    {
        var entries = value.ValueKind == JsonValueKind.Array
            ? value.EnumerateArray()
            : value.ValueKind == JsonValueKind.Object && value.TryGetProperty("Values", out var values) && values.ValueKind == JsonValueKind.Array
                ? values.EnumerateArray()
                : Enumerable.Empty<JsonElement>();

        return entries.Where(item => item.ValueKind == JsonValueKind.Object && item.TryGetProperty("ID", out _));
    }

    /// <summary>
    /// A missing, non-numeric or out-of-range value reads as null, which the hierarchy treats as
    /// top level.
    /// </summary>
    private static long? OptionalLong(JsonElement item, string property) =>
        item.TryGetProperty(property, out var value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out var number)
            ? number : null;

    /// <summary>
    /// JsonElement.ToString gives a JSON string's content without quotes, and null becomes empty.
    /// </summary>
    private static string Text(object? value) => value is JsonElement element ? element.ToString() : value?.ToString() ?? "";
}
