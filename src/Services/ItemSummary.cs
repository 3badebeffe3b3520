/*
 * Holds one backend item as a positional record whose properties System.Text.Json reads and writes
 * under the snake_case names in the attributes, and ItemPostFilter reads its recipient count to
 * apply the client-side recipient range.
 */
using System.Text.Json.Serialization;

namespace Greyhound.Mcp.Services;

/// <summary>
/// The first six parameters are required and every later one defaults to null, so a caller may
/// supply only the core fields. Body, Remarks, UserFields and Attachments keep untyped object
/// values. MatchesRecipients treats a null RecipientsCount as 0, so a filter with
/// recipients_count_min 1 drops such an item, while a filter with only a maximum keeps it.
/// </summary>
public sealed record ItemSummary(
    [property: JsonPropertyName("id")] long Id,
    [property: JsonPropertyName("number")] string Number,
    [property: JsonPropertyName("kind")] string Kind,
    [property: JsonPropertyName("state")] string State,
    [property: JsonPropertyName("subject")] string Subject,
    [property: JsonPropertyName("modified")] string Modified,
    [property: JsonPropertyName("group")] string? Group = null,
    [property: JsonPropertyName("user")] string? User = null,
    [property: JsonPropertyName("topic")] string? Topic = null,
    [property: JsonPropertyName("color")] string? Color = null,
    [property: JsonPropertyName("deeplink")] string? Deeplink = null,
    [property: JsonPropertyName("body")] IReadOnlyDictionary<string, object?>? Body = null,
    [property: JsonPropertyName("user_display_name")] string? UserDisplayName = null,
    [property: JsonPropertyName("from")] string? From = null,
    [property: JsonPropertyName("priority")] string? Priority = null,
    [property: JsonPropertyName("flags")] IReadOnlyList<string>? Flags = null,
    [property: JsonPropertyName("created")] string? Created = null,
    [property: JsonPropertyName("start_date")] string? StartDate = null,
    [property: JsonPropertyName("end_date")] string? EndDate = null,
    [property: JsonPropertyName("remind")] string? Remind = null,
    [property: JsonPropertyName("size")] long? Size = null,
    [property: JsonPropertyName("thread_number")] string? ThreadNumber = null,
    [property: JsonPropertyName("recipients")] IReadOnlyList<string>? Recipients = null,
    [property: JsonPropertyName("recipients_count")] int? RecipientsCount = null,
    [property: JsonPropertyName("remarks")] IReadOnlyList<object?>? Remarks = null,
    [property: JsonPropertyName("user_fields")] IReadOnlyList<object?>? UserFields = null,
    [property: JsonPropertyName("attachments")] IReadOnlyList<object?>? Attachments = null);
