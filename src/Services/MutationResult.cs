/*
 * Turns a tool response into a success result, unless it has an error key, in which case it is
 * returned untouched.
 */
namespace Greyhound.Mcp.Services;

internal static class MutationResult
{
    public static IReadOnlyDictionary<string, object?> Success(
        IReadOnlyDictionary<string, object?> response,
        IReadOnlyList<long> itemIds,
        params KeyValuePair<string, object?>[] values)
    {
        if (response.ContainsKey("error"))
            return response;

        var result = new Dictionary<string, object?>(response, StringComparer.Ordinal)
        {
            ["ok"] = true,
            ["item_ids"] = itemIds
        };
        // item_id is set only for exactly one id. Extra values are written last and can overwrite
        // any earlier key.
        if (itemIds.Count == 1)
            result["item_id"] = itemIds[0];

        foreach (var value in values)
            result[value.Key] = value.Value;

        return result;
    }
}
