/*
 * Declares immutable records that carry search filter options and a count result serialized to
 * JSON.
 */
namespace Greyhound.Mcp.Services;

using System.Text.Json.Serialization;

/// <summary>
/// Either bound may be null; the field defaults to StartDate, with GreaterEqual applied to From and
/// LessEqual to To.
/// </summary>
public sealed record DateRange(
    DateField Field = DateField.StartDate,
    DateTimeOffset? From = null,
    DateComparison FromOperator = DateComparison.GreaterEqual,
    DateTimeOffset? To = null,
    DateComparison ToOperator = DateComparison.LessEqual);

/// <summary>
/// FieldRef and FieldName are both nullable, and CombineWithOr defaults to false.
/// </summary>
public sealed record UserFieldFilter(
    long? FieldRef,
    string? FieldName,
    UserFieldComparison Compare,
    string? Value,
    bool CombineWithOr = false);

/// <summary>
/// JsonPropertyName maps each property to a snake_case key; Exact defaults to false and the last
/// three properties default to null.
/// </summary>
public sealed record CountResult(
    [property: JsonPropertyName("count")] int Count,
    [property: JsonPropertyName("thread_count")] int ThreadCount,
    [property: JsonPropertyName("thread_numbers")] IReadOnlyList<string> ThreadNumbers,
    [property: JsonPropertyName("truncated")] bool Truncated,
    [property: JsonPropertyName("count_semantics")] string CountSemantics,
    [property: JsonPropertyName("exact")] bool Exact = false,
    [property: JsonPropertyName("item_ids")] IReadOnlyList<long>? ItemIds = null,
    [property: JsonPropertyName("hint")] string? Hint = null,
    [property: JsonPropertyName("subgroups_hint")] IReadOnlyDictionary<string, object?>? SubgroupsHint = null);
