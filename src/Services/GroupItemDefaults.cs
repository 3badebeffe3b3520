using System.Text.Json;
using Greyhound.Mcp.Client;
using Microsoft.Extensions.Logging;

namespace Greyhound.Mcp.Services;

/// <summary>
/// What a new item takes from its group when the caller leaves it open: the group's default
/// template for the item kind and, for e-mails, the group's default e-mail signature. Both
/// lookups are best effort: a failure is logged and yields null, so create_item goes on without.
/// </summary>
public sealed class GroupItemDefaults
{
    /// <summary>The e-mail bit of DefaultKinds (AdministrationValueLists.Kinds).</summary>
    private const int EmailKind = 1;

    private readonly ICommunicationClient client;
    private readonly ILogger? logger;

    public GroupItemDefaults(ICommunicationClient client, ILogger<CommunicationService>? logger)
    {
        this.client = client;
        this.logger = logger;
    }

    /// <summary>The ID of the template the backend marks Default for this group and kind, or null.</summary>
    public async Task<long?> FindDefaultTemplateAsync(long groupId, int kind, CancellationToken cancellationToken)
    {
        try
        {
            var templates = await client.Template.GetListAsync(groupId, kind, cancellationToken).RawAsync();
            return Entries(templates)
                .Where(template => template.TryGetProperty("Default", out var isDefault) && isDefault.ValueKind == JsonValueKind.True)
                .Select(template => Number(template, "ID"))
                .FirstOrDefault(id => id > 0);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            logger?.LogWarning(exception, "The default template of group {GroupId} could not be read.", groupId);
            return null;
        }
    }

    /// <summary>The HTML of the signature assigned to this group as its e-mail default, or null.</summary>
    public async Task<string?> FindEmailSignatureHtmlAsync(long groupId, CancellationToken cancellationToken)
    {
        try
        {
            var signatures = await client.Signature.GetListAsync(true, cancellationToken).RawAsync();
            return Entries(signatures)
                .Where(signature => signature.TryGetProperty("Groups", out var groups) && Entries(groups).Any(group =>
                    Number(group, "GroupRef") == groupId && ((Number(group, "DefaultKinds") ?? 0) & EmailKind) != 0))
                .Select(signature => signature.TryGetProperty("HtmlData", out var html) && html.ValueKind == JsonValueKind.String ? html.GetString() : null)
                .FirstOrDefault(html => !string.IsNullOrEmpty(html));
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            logger?.LogWarning(exception, "The e-mail signature of group {GroupId} could not be read.", groupId);
            return null;
        }
    }

    private static IEnumerable<JsonElement> Entries(JsonElement list) =>
        list.ValueKind == JsonValueKind.Array ? list.EnumerateArray() : [];

    private static long? Number(JsonElement entry, string property) =>
        entry.TryGetProperty(property, out var value) && value.TryGetInt64(out var number) ? number : null;
}
