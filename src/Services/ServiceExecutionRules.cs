/*
 * Shared service helpers: policy checks, validators that throw ArgumentException, catalog lookups
 * that turn user, group, topic, color or user-field references into numeric ids, and conversion of
 * exceptions into error payloads.
 */
using System.Linq;
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Enrichment;
using Greyhound.Mcp.Server;

namespace Greyhound.Mcp.Services;

public static class ServiceExecutionRules
{
    public static Dictionary<string, object?>? CheckPolicy(
        ToolAccessPolicy policy,
        string tool,
        bool sendRequested = false)
        => policy.CheckDispatch(tool, sendRequested);

    public static void RequirePositiveItemIds(IReadOnlyCollection<long> itemIds)
    {
        // An empty collection fails, as does any id of zero or below.
        if (itemIds.Count == 0 || itemIds.Any(id => id <= 0))
            throw new ArgumentException("At least one positive item id is required.", nameof(itemIds));
    }

    public static void RequirePositiveItemId(long itemId)
    {
        if (itemId <= 0)
            throw new ArgumentException("A positive item id is required.", nameof(itemId));
    }

    public static void RequireNonEmpty(string value, string parameterName)
    {
        if (string.IsNullOrWhiteSpace(value))
            throw new ArgumentException($"{parameterName} is required.", parameterName);
    }

    /// <summary>
    /// Arguments alternate name, value. RequireAtLeastOne("name", null, "path", "x") passes because
    /// "x" is set; if every value is null or whitespace, it throws listing name and path.
    /// </summary>
    public static void RequireAtLeastOne(params string[] namedValues)
    {
        var names = namedValues.Where((_, index) => index % 2 == 0);
        var values = namedValues.Where((_, index) => index % 2 == 1);
        if (values.All(string.IsNullOrWhiteSpace))
            throw new ArgumentException($"At least one of {string.Join(", ", names)} is required.");
    }

    public static object? ResolveCatalogReference(string kind, object? value, ReferenceCatalogAccessor catalog)
    {
        // Each kind picks a primary catalog. User, group and topic also get a second catalog,
        // which is tried when the first finds nothing.
        var (nameToId, idToName) = kind switch
        {
            "user" => (catalog.Users, catalog.UserLogins),
            "group" => (catalog.Groups, catalog.GroupPaths),
            "topic" => (catalog.Topics, catalog.TopicPaths),
            "color" => (catalog.Colors, null),
            "user_field" => (catalog.UserFields, null),
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unknown reference catalog.")
        };
        var text = value is System.Text.Json.JsonElement element ? element.ToString() : value?.ToString() ?? "";
        // For users only, 'none' in any case or '0' maps to 0.
        if (kind == "user" && (string.Equals(text, "none", StringComparison.OrdinalIgnoreCase) || text == "0"))
            return 0L;
        if (long.TryParse(text, out var id))
            return id;
        // A lookup matches the entry value case-insensitively and parses its key as the id, so a
        // value 'Sales' stored under key '12' resolves to 12.
        var resolved = FindReference(nameToId, text);
        if (resolved.Key is null && idToName is not null)
            resolved = FindReference(idToName, text);
        // If nothing matches or the key is not numeric, the original value object is returned
        // rather than its text.
        return long.TryParse(resolved.Key, out id) ? id : value;
    }

    private static KeyValuePair<string, string> FindReference(
        IReadOnlyDictionary<string, string> catalog,
        string value)
        => catalog.FirstOrDefault(pair => string.Equals(pair.Value, value, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Only the exception message reaches the payload; the exception type and stack trace are
    /// dropped.
    /// </summary>
    public static Dictionary<string, object?> ConvertException(
        string tool,
        Exception exception,
        string nextStepHint = "Check the request values and retry.")
    {
        return ErrorPayloads.General(tool, exception.Message, nextStepHint);
    }
}
