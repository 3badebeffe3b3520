/*
 * Lists and fetches GREYHOUND textblocks through the injected client and turns the loosely typed
 * backend responses into small dictionaries. Both public methods pass through
 * BackendResponse.AsDictionaryAsync. The helpers then accept either JsonElement values or
 * already-built dictionaries and sequences. Listing filters blocks by a case-insensitive substring
 * and caps the count. Fetching resolves the caller's variables on the backend and reports which
 * free variables are still unfilled.
 */
using System.Text.Json;

using Greyhound.Mcp.Client;
using Greyhound.Mcp.GreyhoundLib.Items;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Inspection of GREYHOUND textblock variables through the shared RPC client.
/// </summary>
public sealed class TextBlockService(Client.ITextBlockClient client) : ITextBlockService
{
    /// <summary>
    /// The list filter matches these names exactly, because it uses the object overload of Text,
    /// which does no camelCase fallback.
    /// </summary>
    private static readonly string[] SearchableFields = ["Name", "Path", "KeyWords"];
    private readonly Client.ITextBlockClient _client = client;

    public async Task<object> ListTextBlocksAsync(string? query = null, int limit = 25, CancellationToken cancellationToken = default)
    {
        var response = await BackendResponse.AsDictionaryAsync(_client.TextBlock.GetCompleteListAsync(true, cancellationToken));
        var blocks = Blocks(response);
        // When no array is found, the backend response is returned untouched.
        if (blocks is null)
        {
            return response;
        }

        // An empty or whitespace query keeps every block. A missing field reads as "", so it never
        // matches a non-empty query.
        var filtered = string.IsNullOrWhiteSpace(query) ? blocks : blocks.Where(block =>
            SearchableFields.Any(field => Text(block, field).Contains(query, StringComparison.OrdinalIgnoreCase))).ToList();
        // Clamping turns limit 0 into 1 and 500 into 200. With 30 matches and limit 25, count is
        // 25 and truncated is true.
        var bounded = filtered.Take(Math.Clamp(limit, 1, 200)).ToArray();
        return new Dictionary<string, object?>(StringComparer.Ordinal)
        {
            ["textblocks"] = bounded.Select(Compact).ToArray(),
            ["count"] = bounded.Length,
            ["truncated"] = filtered.Count > bounded.Length
        };
    }

    public Task<object> GetTextBlockAsync(string id, CancellationToken cancellationToken = default) =>
        GetTextBlockAsync(id, null, null, cancellationToken);

    public async Task<object> GetTextBlockAsync(string id, IReadOnlyDictionary<string, string>? variables, long? itemId, CancellationToken cancellationToken = default)
    {
        // An empty variables dictionary is sent as null, the same as passing none.
        RpcVariableItem[]? rpcVariables = variables?.Count > 0
            ? [.. variables.Select(pair => new RpcVariableItem { Name = pair.Key, Data = pair.Value })]
            : null;
        var response = await BackendResponse.AsDictionaryAsync(_client.TextBlock.GetWithVariablesAsync(
            id,
            false,
            rpcVariables,
            itemId,
            cancellationToken));
        // The first object-valued entry is taken as the textblock. If there is none, the response
        // itself is read as the field set.
        var source = response.Values.FirstOrDefault(value => value is JsonElement { ValueKind: JsonValueKind.Object }) ?? response;
        var fields = ToDictionary(source);
        string[] freeVariables = [.. FreeVariables(fields)];
        // ContainsKey uses the caller's dictionary comparer. With free variables [$Name, $Date]
        // and supplied {$Name}, open is [$Date].
        string[] open = [.. freeVariables.Where(variable => variables is null || !variables.ContainsKey(variable))];
        return new Dictionary<string, object?>
        {
            ["id"] = Value(fields, "ID"),
            ["name"] = Text(fields, "Name"),
            ["subject"] = Text(fields, "Subject"),
            ["html"] = Text(fields, "HtmlData") ?? Text(fields, "html"),
            ["text"] = Text(fields, "TextData") ?? Text(fields, "text"),
            ["free_variables"] = freeVariables,
            ["open_variables"] = open
        };
    }

    /// <summary>
    /// The two lists are merged and deduplicated ignoring case, keeping the first spelling, before
    /// the $User/$Item filter runs.
    /// </summary>
    private static string[] FreeVariables(IReadOnlyDictionary<string, object?> fields) =>
        [.. Values(fields, "HtmlVariables").Concat(Values(fields, "TextVariables"))
            .Distinct(StringComparer.OrdinalIgnoreCase).Where(IsFreeVariable)];

    // Free variables are exactly those not prefixed with the bare
    // namespaces $User.* or $Item.*. Tool callers see these names, so the
    // prefix test must not drift from it.
    private static bool IsFreeVariable(string variable) =>
        !variable.TrimStart('$').StartsWith("User.", StringComparison.OrdinalIgnoreCase) &&
        !variable.TrimStart('$').StartsWith("Item.", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns the first array-valued entry in dictionary enumeration order.
    /// </summary>
    private static List<object?>? Blocks(IReadOnlyDictionary<string, object?> response)
    {
        foreach (var value in response.Values)
        {
            if (value is JsonElement { ValueKind: JsonValueKind.Array } element)
            {
                return [.. element.EnumerateArray().Select(element => (object?)element)];
            }
            if (value is IEnumerable<object?> values)
            {
                return [.. values];
            }
        }
        return null;
    }

    /// <summary>
    /// Property lookup on a JsonElement is case-sensitive. A missing property falls through to the
    /// "" arm, so this overload never returns null.
    /// </summary>
    private static string Text(object? block, string field)
    {
        return block switch
        {
            JsonElement { ValueKind: JsonValueKind.Object } element when element.TryGetProperty(field, out var value) => value.ToString(),
            IReadOnlyDictionary<string, object?> values => values.GetValueOrDefault(field)?.ToString() ?? "",
            _ => ""
        };
    }

    private static IReadOnlyDictionary<string, object?> Compact(object? block)
    {
        var fields = ToDictionary(block);
        return new Dictionary<string, object?>
        {
            ["id"] = Value(fields, "ID"),
            ["name"] = Text(fields, "Name"),
            ["path"] = Text(fields, "Path"),
            ["subject"] = Text(fields, "Subject")
        };
    }

    /// <summary>
    /// Re-deserializing a JSON object leaves its nested values as JsonElement. Any other input
    /// becomes an empty dictionary, so later lookups return null.
    /// </summary>
    private static IReadOnlyDictionary<string, object?> ToDictionary(object? value) => value switch
    {
        JsonElement { ValueKind: JsonValueKind.Object } element =>
            JsonSerializer.Deserialize<Dictionary<string, object?>>(element.GetRawText()) ?? [],
        IReadOnlyDictionary<string, object?> fields => fields,
        _ => new Dictionary<string, object?>()
    };

    // Try the key as given first, then its lowerCamelCase form.
    private static object? Value(IReadOnlyDictionary<string, object?> fields, string key)
    {
        if (fields.TryGetValue(key, out var value))
        {
            return value;
        }

        // For example, "HtmlData" becomes "htmlData". key must be non-empty for key[0] to exist.
        var camelKey = char.ToLowerInvariant(key[0]) + key[1..];
        return fields.GetValueOrDefault(camelKey);
    }

    private static string? Text(IReadOnlyDictionary<string, object?> fields, string key) => Value(fields, key)?.ToString();

    /// <summary>
    /// A missing or non-array value yields no names rather than failing.
    /// </summary>
    private static IEnumerable<string> Values(IReadOnlyDictionary<string, object?> fields, string key) => Value(fields, key) switch
    {
        JsonElement { ValueKind: JsonValueKind.Array } values => values.EnumerateArray().Select(value => value.ToString()),
        IEnumerable<object?> values => values.Select(value => value?.ToString() ?? string.Empty),
        _ => []
    };
}
