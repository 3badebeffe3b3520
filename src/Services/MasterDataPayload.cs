using System.Globalization;
using System.Text.Json;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Builds the payload for a master-data write operation.
/// </summary>
/// <remarks>
/// The payload is derived from the object that the server returns directly before a write: the stored
/// properties minus those that cannot be set, with only the requested changes applied on top.
/// </remarks>
public static class MasterDataPayload
{
    /// <summary>Fields the backend assigns itself and that must never be part of a write payload.</summary>
    private static readonly HashSet<string> CreateDefaults = new(StringComparer.Ordinal)
    {
        "WorkSpace", "Synchronisation", "FirstSynchronisation", "NextSynchronisation", "ContentSynchronisation"
    };

    /// <summary>
    /// Converts a stored object returned by the backend into an editable write payload.
    /// </summary>
    /// <param name="stored">The current server representation.</param>
    /// <param name="additionalReadOnlyFields">Fields that exist in the model but cannot be set for this type.</param>
    public static Dictionary<string, object?> Editable(
        IReadOnlyDictionary<string, object?> stored,
        params string[] additionalReadOnlyFields)
    {
        // The stored dictionary is copied, so the caller's object is left unchanged. Path and
        // LockData are always removed, and removing an absent field does nothing.
        var payload = new Dictionary<string, object?>(stored, StringComparer.Ordinal);
        payload.Remove("Path");
        payload.Remove("LockData");
        foreach (var field in additionalReadOnlyFields)
            payload.Remove(field);
        return payload;
    }

    /// <summary>Applies only the requested changes on top of <see cref="Editable"/>.</summary>
    public static Dictionary<string, object?> Merge(
        IReadOnlyDictionary<string, object?> stored,
        IReadOnlyDictionary<string, object?> changes,
        params string[] additionalReadOnlyFields)
    {
        // Read-only fields are removed before the changes are applied, so a change that names one
        // of them is still sent. A change for a field the stored object lacks adds that field.
        var payload = Editable(stored, additionalReadOnlyFields);
        foreach (var change in changes)
            payload[change.Key] = change.Value;
        return payload;
    }

    /// <summary>
    /// Returns requested changes that the backend did not persist.
    /// </summary>
    /// <remarks>
    /// Comparing the fields that were actually sent against the object the backend then returns turns a
    /// silent success into an enforceable tool failure.
    /// </remarks>
    public static string[] NotApplied(
        IReadOnlyDictionary<string, object?> changes,
        IReadOnlyDictionary<string, object?> after,
        Func<string, string> fieldName) =>
        changes
            .Where(change => !IsApplied(change.Key, change.Value, after))
            .Select(change => fieldName(change.Key))
            .Distinct(StringComparer.Ordinal)
            .ToArray();

    /// <summary>
    /// Returns requested values that a <em>create</em> did not persist, so a created record with
    /// only its defaults filled in is never reported as a success.
    /// </summary>
    /// <remarks>
    /// Fields the backend fills in by default (such as <c>WorkSpace</c>) are excluded, because their value
    /// in the create response is the default rather than the value that was sent.
    /// </remarks>
    public static string[] NotAppliedOnCreate(
        IReadOnlyDictionary<string, object?> payload,
        IReadOnlyDictionary<string, object?> created,
        Func<string, string> fieldName)
    {
        // Only the default-filled fields are dropped. Every other sent field, including ones the
        // caller did not change, must come back equal.
        var required = payload
            .Where(field => !CreateDefaults.Contains(field.Key))
            .ToDictionary(field => field.Key, field => field.Value, StringComparer.Ordinal);
        return NotApplied(required, created, fieldName);
    }

    /// <summary>
    /// Reads the assignments a list field actually holds on a created record.
    /// </summary>
    /// <remarks>
    /// Anything other than a list of numbers reads as no assignment at all.
    /// </remarks>
    public static long[] LongList(object? value) => value switch
    {
        null => [],
        JsonElement element when element.ValueKind == JsonValueKind.Array =>
            [.. element.EnumerateArray()
                .Where(item => item.ValueKind == JsonValueKind.Number)
                .Select(item => item.GetInt64())],
        string => [],
        System.Collections.IEnumerable collection =>
            [.. collection.Cast<object?>()
                .Select(item => long.TryParse(item?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : (long?)null)
                .Where(item => item.HasValue)
                .Select(item => item!.Value)],
        _ => []
    };

    /// <summary>Reads a numeric identifier from a write response, which the backend reports with varying casing.</summary>
    public static long? Id(IReadOnlyDictionary<string, object?> response) =>
        Number(response, "ID") ?? Number(response, "Id") ?? Number(response, "id") ?? Number(response, "value");

    /// <summary>Reads a numeric value from a write response.</summary>
    public static long? Number(IReadOnlyDictionary<string, object?> response, string key) =>
        response.TryGetValue(key, out var value) && long.TryParse(value?.ToString(), out var number) ? number : null;

    /// <summary>Reads a textual value from a write response.</summary>
    public static string? Text(IReadOnlyDictionary<string, object?> response, string key) =>
        response.TryGetValue(key, out var value) ? value?.ToString() : null;

    /// <summary>
    /// Reads a numeric value from a write response, preserving fractional results.
    /// </summary>
    public static double? Fraction(IReadOnlyDictionary<string, object?> response, string key) =>
        response.TryGetValue(key, out var value) && value is (long or double)
            ? Convert.ToDouble(value, CultureInfo.InvariantCulture)
            : null;

    /// <summary>Reads a boolean value from a write response.</summary>
    public static bool? Flag(IReadOnlyDictionary<string, object?> response, string key) =>
        response.TryGetValue(key, out var value) && value is bool flag ? flag : null;

    private static bool IsApplied(string key, object? expected, IReadOnlyDictionary<string, object?> after)
    {
        switch (expected)
        {
            // This is checked before the type cases, so ParentRef always compares as a placement
            // whatever type was sent. A sent null and a returned 0 both normalize to no parent and
            // count as applied. A sent value that is not a long reads as no parent.
            case var _ when key is "ParentRef":
                // Root and none are the same placement across the three entities.
                return MasterDataReferences.NormalizeParent(Number(after, key)) == MasterDataReferences.NormalizeParent(expected as long?);

            // Order is ignored but duplicates count: sent [3, 1] matches stored [1, 3], while sent
            // [1, 1] does not match stored [1].
            case long[] expectedList:
                // A list is owned as a whole; partial persistence is not a meaningful outcome to report.
                return LongList(after.GetValueOrDefault(key)).Order().SequenceEqual(expectedList.Order());

            // A missing or unreadable value reads as 0, so a requested 0 counts as applied when
            // the field is absent.
            case long expectedNumber:
                return (Number(after, key) ?? 0) == expectedNumber;

            // This is an exact comparison. A missing value, or one that is not a boxed long or
            // double, reads as 0.
            case double expectedFraction:
                return (Fraction(after, key) ?? 0) == expectedFraction;

            // A missing or non-boolean value reads as false.
            case bool expectedFlag:
                return (Flag(after, key) ?? false) == expectedFlag;

            case IReadOnlyList<IReadOnlyDictionary<string, object?>> expectedEntries:
                return EntriesMatch(expectedEntries, after.GetValueOrDefault(key));

            default:
                // Compare textual forms, reading a missing value as empty.
                return string.Equals(Text(after, key) ?? string.Empty, expected?.ToString() ?? string.Empty, StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Compares machine-state lines field by field.
    /// </summary>
    private static bool EntriesMatch(IReadOnlyList<IReadOnlyDictionary<string, object?>> expected, object? actual)
    {
        // Only a JSON array is read. Any other returned value counts as no lines, so a non-empty
        // expectation fails.
        var stored = actual is JsonElement { ValueKind: JsonValueKind.Array } list
            ? [.. list.EnumerateArray().Select(BackendResponse.AsDictionary)]
            : Array.Empty<IReadOnlyDictionary<string, object?>>();

        // Counts must be equal, and each expected line needs some stored line that agrees on every
        // field it names; extra stored fields are ignored. Matching is not one-to-one, so one
        // stored line can satisfy several identical expected lines.
        return stored.Length == expected.Count
            && expected.All(entry => stored.Any(candidate =>
                entry.All(field => string.Equals(Comparable(Text(candidate, field.Key)), Comparable(field.Value?.ToString()), StringComparison.Ordinal))));
    }

    /// <summary>Treats missing, empty and zero values as the same empty value.</summary>
    private static string? Comparable(string? value) => value is null or "" or "0" ? string.Empty : value;
}
