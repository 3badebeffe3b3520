/*
 * Converts awaited backend RPC responses into the shapes the services use: the raw JsonElement, a
 * flat dictionary of scalars, a normalized dictionary, or a list of attachment records. Each async
 * extension awaits the response and passes its Raw element to one of the synchronous mappers
 * below. For attachments, every array entry is normalized by ReadResponseMapper before Number and
 * Text read its fields.
 */
using System.Globalization;
using System.Text.Json;
using Greyhound.Mcp.Enrichment;
using Greyhound.Mcp.GreyhoundLib;

namespace Greyhound.Mcp.Services;

internal static class BackendResponse
{
    public static JsonElement AsApiPayload(this object value) =>
        JsonSerializer.SerializeToElement(value);

    public static async Task<JsonElement> RawAsync<T>(this Task<RpcResponse<T>> response)
    {
        var backend = await response;
        return backend.Raw;
    }

    public static async Task<IReadOnlyDictionary<string, object?>> AsDictionaryAsync<T>(
        this Task<RpcResponse<T>> response)
    {
        var backend = await response;
        return AsDictionary(backend.Raw);
    }

    public static async Task<IReadOnlyDictionary<string, object?>> AsNormalizedDictionaryAsync<T>(
        this Task<RpcResponse<T>> response)
    {
        var backend = await response;
        return ReadResponseMapper.NormalizeBackendObject(backend.Raw);
    }

    public static async Task<IReadOnlyList<BackendAttachment>> AsAttachmentsAsync<T>(
        this Task<RpcResponse<T>> response)
    {
        var backend = await response;
        return MapAttachments(backend.Raw);
    }

    public static IReadOnlyDictionary<string, object?> AsDictionary(JsonElement value)
    {
        // A non-object root, such as an array or a bare number, is returned whole under the single
        // key "value".
        if (value.ValueKind != JsonValueKind.Object)
        {
            return new Dictionary<string, object?> { ["value"] = value };
        }

        // ToDictionary throws on duplicate keys, so an object that repeats a property name fails
        // here.
        return value.EnumerateObject()
            .ToDictionary(property => property.Name, property => Scalar(property.Value),
                StringComparer.Ordinal);
    }

    /// <summary>
    /// Integral numbers become long and others double: 2 gives 2L, 1.5 gives 1.5. Arrays and
    /// objects stay as JsonElement.
    /// </summary>
    private static object? Scalar(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => value.GetString(),
        JsonValueKind.Number when value.TryGetInt64(out var integer) => integer,
        JsonValueKind.Number => value.GetDouble(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Null or JsonValueKind.Undefined => null,
        _ => value,
    };

    private static BackendAttachment[] MapAttachments(JsonElement value)
    {
        // Anything but a JSON array yields an empty list, not an error.
        if (value.ValueKind != JsonValueKind.Array)
        {
            return [];
        }

        return value.EnumerateArray()
            .Select(entry =>
            {
                var fields = ReadResponseMapper.NormalizeBackendObject(entry);
                return new BackendAttachment(
                    Number(fields, "AttachmentID", "ID"),
                    Text(fields, "Name"),
                    Text(fields, "ContentType"),
                    Number(fields, "Revision"),
                    Number(fields, "Size"));
            })
            .ToArray();
    }

    private static string? Text(Dictionary<string, object?> fields, string key) =>
        fields.TryGetValue(key, out var value) ? value?.ToString() : null;

    private static long Number(Dictionary<string, object?> fields, string key, string? fallback = null)
    {
        // The fallback is read only when the key itself is absent. A present key holding null does
        // not fall back, and so gives 0.
        object? raw = fields.TryGetValue(key, out var value)
            ? value
            : fallback is not null && fields.TryGetValue(fallback, out var fallbackValue)
                ? fallbackValue
                : null;
        // Text that is not an integer gives 0, so 3.5 or "abc" both become 0.
        return long.TryParse(raw?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture,
            out var parsed)
            ? parsed
            : 0;
    }
}

public sealed record BackendAttachment(
    long Id,
    string? Name,
    string? ContentType,
    long Revision,
    long Size);
