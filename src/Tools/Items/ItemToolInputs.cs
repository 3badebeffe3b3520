/*
 * Converts loosely typed tool inputs (strings and JSON elements) into the service's date-range,
 * user-field filter and ordering values. Each field or operator name goes through ParseEnum, which
 * looks it up in one of the static case-insensitive tables and uses a per-call default when the
 * text is null or whitespace. Timestamps go through ToTimestamp, which tries whole unix seconds
 * before date parsing. Any value that cannot be read raises ArgumentException naming the input
 * path, such as "date_range.from_op". The tables are never changed after initialization, so the
 * parsers keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Greyhound.Mcp.Services;

namespace Greyhound.Mcp.Tools.Items;

/// <summary>
/// Filter on one of the item date fields. Every part is optional; an empty <c>field</c> means
/// start_date, and callers can filter on just one side of the window.
/// </summary>
public sealed record DateRangeInput(
    [property: System.ComponentModel.Description("start_date | end_date | created | modified")]
    string? @field = null,
    [property: System.ComponentModel.Description("Unix timestamp or ISO date")]
    JsonElement? from = null,
    [property: System.ComponentModel.Description("lt | le | eq | gt | ge")]
    string? from_op = null,
    [property: System.ComponentModel.Description("Unix timestamp or ISO date")]
    JsonElement? to = null,
    [property: System.ComponentModel.Description("lt | le | eq | gt | ge")]
    string? to_op = null);

/// <summary>
/// A filter on a user-defined item field. Either <c>field_id</c> or <c>field_name</c> must be supplied.
/// </summary>
/// <param name="combine">"and" (default) or "or".</param>
public sealed record UserFieldFilterInput(
    string? field_name = null,
    int? field_id = null,
    [property: System.ComponentModel.Description("eq | neq | starts | not_starts | ends | not_ends | contains | not_contains | gt | ge | lt | le")]
    string? op = null,
    string? value = null,
    [property: System.ComponentModel.Description("and | or")]
    string? combine = null);

/// <summary>
/// Parsing of the tool input records into the service's record model. Unknown operators and
/// fields are an <see cref="ArgumentException"/> so the tool wrapper can turn them into an error
/// result the model can self-correct from, instead of silently matching nothing.
/// </summary>
internal static class ItemToolInputs
{
    /// <summary>
    /// The ignore-case comparer lets "Start_Date" match, and ParseEnum lists these keys in its
    /// error text.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, DateField> DateFields =
        new Dictionary<string, DateField>(System.StringComparer.OrdinalIgnoreCase)
        {
            ["start_date"] = DateField.StartDate,
            ["end_date"] = DateField.EndDate,
            ["created"] = DateField.Created,
            ["modified"] = DateField.Modified
        };

    /// <summary>
    /// Shared by from_op and to_op, so both bounds accept the same five operators.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, DateComparison> DateOperators =
        new Dictionary<string, DateComparison>(System.StringComparer.OrdinalIgnoreCase)
        {
            ["lt"] = DateComparison.Less,
            ["le"] = DateComparison.LessEqual,
            ["eq"] = DateComparison.Equal,
            ["gt"] = DateComparison.Greater,
            ["ge"] = DateComparison.GreaterEqual
        };

    /// <summary>
    /// Kept apart from DateOperators even where names match, because the values belong to a
    /// different enum.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, UserFieldComparison> UserFieldOperators =
        new Dictionary<string, UserFieldComparison>(System.StringComparer.OrdinalIgnoreCase)
        {
            ["eq"] = UserFieldComparison.Equal,
            ["neq"] = UserFieldComparison.NotEqual,
            ["starts"] = UserFieldComparison.Starts,
            ["not_starts"] = UserFieldComparison.NotStarts,
            ["ends"] = UserFieldComparison.Ends,
            ["not_ends"] = UserFieldComparison.NotEnds,
            ["contains"] = UserFieldComparison.Contains,
            ["not_contains"] = UserFieldComparison.NotContains,
            ["gt"] = UserFieldComparison.Greater,
            ["ge"] = UserFieldComparison.GreaterEqual,
            ["lt"] = UserFieldComparison.Less,
            ["le"] = UserFieldComparison.LessEqual
        };

    /// <summary>
    /// The explicit "none" key is the only way to get ItemOrderField.None, because empty input
    /// falls back to StartDate.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, ItemOrderField> OrderFields =
        new Dictionary<string, ItemOrderField>(System.StringComparer.OrdinalIgnoreCase)
        {
            ["group"] = ItemOrderField.Group,
            ["user"] = ItemOrderField.User,
            ["topic"] = ItemOrderField.Topic,
            ["color"] = ItemOrderField.Color,
            ["priority"] = ItemOrderField.Priority,
            ["from"] = ItemOrderField.From,
            ["subject"] = ItemOrderField.Subject,
            ["number"] = ItemOrderField.Number,
            ["size"] = ItemOrderField.Size,
            ["start_date"] = ItemOrderField.StartDate,
            ["end_date"] = ItemOrderField.EndDate,
            ["created"] = ItemOrderField.Created,
            ["modified"] = ItemOrderField.Modified,
            ["remind"] = ItemOrderField.Remind,
            ["recipient"] = ItemOrderField.Recipient,
            ["id"] = ItemOrderField.Id,
            ["none"] = ItemOrderField.None
        };

    /// <summary>
    /// A null input means no date filter. The defaults give an inclusive window: with only from 100
    /// and to 200 supplied, this builds start_date ge 100 and le 200. Either bound may stay null to
    /// filter one side only.
    /// </summary>
    public static DateRange? ToDateRange(DateRangeInput? input)
    {
        if (input is null)
        {
            return null;
        }

        return new DateRange(
            ParseEnum(input.field, DateFields, "date_range.field", DateField.StartDate),
            ToTimestamp(input.from, "date_range.from"),
            ParseEnum(input.from_op, DateOperators, "date_range.from_op", DateComparison.GreaterEqual),
            ToTimestamp(input.to, "date_range.to"),
            ParseEnum(input.to_op, DateOperators, "date_range.to_op", DateComparison.LessEqual));
    }

    public static IReadOnlyList<UserFieldFilter>? ToUserFieldFilters(UserFieldFilterInput[]? inputs)
    {
        // An empty array is treated the same as null, so callers see no filter rather than an
        // empty list.
        if (inputs is null || inputs.Length == 0)
        {
            return null;
        }

        // Entries are parsed in order, and the first bad entry throws, so no partial list is
        // returned.
        return [.. System.Linq.Enumerable.Select(inputs, input =>
        {
            // A whitespace-only name counts as missing, but any field_id, including 0, counts as
            // supplied.
            if (input.field_id is null && string.IsNullOrWhiteSpace(input.field_name))
            {
                throw new ArgumentException("user_field_filters entries need either 'field_id' or 'field_name'.", nameof(inputs));
            }

            // A missing value becomes an empty string. Combine is true only for "or", so "and",
            // null or any other text means and.
            return new UserFieldFilter(
                input.field_id,
                input.field_name,
                ParseEnum(input.op, UserFieldOperators, "user_field_filters.op", UserFieldComparison.Equal),
                input.value ?? "",
                string.Equals(input.combine, "or", System.StringComparison.OrdinalIgnoreCase));
        })];
    }

    /// <summary>
    /// An empty order_by sorts by start date.
    /// </summary>
    public static ItemOrderField ToOrderField(string? value) =>
        ParseEnum(value, OrderFields, "order_by", ItemOrderField.StartDate);

    /// <summary>
    /// Only null defaults to descending. An empty or whitespace string matches neither arm and
    /// throws, unlike ParseEnum.
    /// </summary>
    public static bool ToDescending(string? value) => value switch
    {
        null => true,
        var v when string.Equals(v, "desc", System.StringComparison.OrdinalIgnoreCase) => true,
        var v when string.Equals(v, "asc", System.StringComparison.OrdinalIgnoreCase) => false,
        var v => throw new ArgumentException($"Unknown order_direction '{v}'. Use 'asc' or 'desc'.", nameof(value))
    };

    /// <summary>
    /// Accepts a unix timestamp (number or numeric string) or an ISO-8601 date string.
    /// </summary>
    private static DateTimeOffset? ToTimestamp(JsonElement? value, string parameterName)
    {
        // An absent property and an explicit JSON null both mean no bound.
        if (value is not JsonElement element || element.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
        {
            return null;
        }

        // TryGetInt64 fails for fractional or out-of-range numbers, which then fall through to the
        // text parsers. FromUnixTimeSeconds throws ArgumentOutOfRangeException for seconds outside
        // the DateTimeOffset range.
        if (element.ValueKind == JsonValueKind.Number && element.TryGetInt64(out var unixSeconds))
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixSeconds);
        }

        // Non-string kinds use their raw JSON text, so they still reach the parsers and the error
        // message.
        var text = element.ValueKind == JsonValueKind.String ? element.GetString()! : element.GetRawText();

        // Digit-only strings are read as seconds before any date parsing, so "20240101" becomes
        // 20,240,101 seconds after the epoch.
        if (long.TryParse(text, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out unixSeconds))
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixSeconds);
        }

        // AssumeLocal gives a date string with no offset the local time zone offset of the running
        // process.
        if (DateTimeOffset.TryParse(text, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeLocal, out var parsed))
        {
            return parsed;
        }

        // The error names the parameter path and echoes the text, so the caller can correct the
        // input.
        throw new ArgumentException($"'{parameterName}' must be a unix timestamp or an ISO date, got '{text}'.", parameterName);
    }

    /// <summary>
    /// Empty input gets the supplied fallback (so no date_range.field still defaults to start_date),
    /// but anything else that doesn't match a known name is an error.
    /// </summary>
    private static TValue ParseEnum<TValue>(string? value, IReadOnlyDictionary<string, TValue> known, string parameterName, TValue fallback)
    {
        // Null, empty and whitespace-only input all return the caller's fallback.
        if (string.IsNullOrWhiteSpace(value))
        {
            return fallback;
        }

        // The lookup uses the dictionary's ignore-case comparer, and the error lists every allowed
        // key.
        return known.TryGetValue(value, out var found)
            ? found
            : throw new ArgumentException($"Unknown {parameterName} value '{value}'. Allowed: {string.Join(", ", known.Keys)}.", parameterName);
    }
}
