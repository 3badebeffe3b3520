namespace Greyhound.Mcp.Services;

/// <summary>
/// Reply/forward descriptor handed to Greyhound's <c>ItemCreateReplyAsync</c> as <c>resolveUpLinks</c>.
/// </summary>
/// <remarks>
/// <list type="bullet">
/// <item><description><see cref="ItemId"/>: the item being replied to / forwarded.</description></item>
/// <item><description><see cref="Topic"/>: overrides the subject for the reply/forward.</description></item>
/// <item><description><see cref="Color"/>: overrides the item color.</description></item>
/// <item><description><see cref="TextBlockRef"/>: optional text block.</description></item>
/// <item><description><see cref="Remark"/>: free-text remark.</description></item>
/// </list>
/// </remarks>
public sealed record ReplyToItemRequest(
  long ItemId,
  object? Topic = null,
  object? Color = null,
  long? TextBlockRef = null,
  string? Remark = null);
