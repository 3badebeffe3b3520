/*
 * Turns optional JSON tool arguments into typed contact channel or address arrays for the mutation
 * requests. Absent or JSON-null input yields null. Any other input must be a JSON array or a
 * string holding one, and a failure surfaces as an ArgumentException naming the parameter.
 */
using System.Text.Json;
using Greyhound.Mcp.Services;

namespace Greyhound.Mcp.Tools.Contacts;

internal static class ContactToolInputParser
{
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
    };

    public static ContactChannelInput[]? Channels(JsonElement? value, string parameterName)
        => ParseArray<ContactChannelInput>(value, parameterName);

    public static ContactAddressInput[]? Addresses(JsonElement? value, string parameterName)
        => ParseArray<ContactAddressInput>(value, parameterName);

    private static T[]? ParseArray<T>(JsonElement? value, string parameterName)
    {
        if (value is null || value.Value.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
        {
            return null;
        }

        try
        {
            // A string value is unwrapped and then parsed again, so both a raw array and a quoted
            // array text are accepted. A blank string is rejected just below.
            var raw = value.Value.ValueKind == JsonValueKind.String
                ? value.Value.GetString()
                : value.Value.GetRawText();
            if (string.IsNullOrWhiteSpace(raw))
            {
                throw new JsonException("The value is empty.");
            }

            // A string containing the literal null deserializes to null and is rejected as not an
            // array.
            return JsonSerializer.Deserialize<T[]>(raw, SerializerOptions)
                ?? throw new JsonException("The value did not contain an array.");
        }
        catch (JsonException exception)
        {
            throw new ArgumentException(
                $"{parameterName} must be a JSON array or a string containing a JSON array.",
                parameterName,
                exception);
        }
    }
}
