/*
 * Changes a note's subject, body or user fields in a read, merge and write cycle. The item id and
 * the update_item policy are checked first, and at least one field group must be given. The item
 * is then loaded without marking it as being read, and its kind is checked. Only then is it
 * locked, merged and put back whole, with the unlock always attempted. Every failure, including
 * lock and put errors, comes back as an error payload rather than an exception.
 */
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Enrichment;
using Greyhound.Mcp.GreyhoundLib.Items;
using Greyhound.Mcp.Server;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Changes an item's own content (subject, body, user fields). Only notes are supported; the kind
/// is checked before the lock, so an item that cannot be edited is never locked.
/// </summary>
public sealed class ItemContentService(IItemContentClient client, IItemLockClient lockClient, ToolAccessPolicy policy, ReferenceCatalogAccessor? catalog = null)
{
    private const int NoteKind = (int)RpcItemKind.Note;
    private readonly ReferenceCatalogAccessor catalog = catalog ?? new ReferenceCatalogAccessor();

    public async Task<IReadOnlyDictionary<string, object?>> UpdateItemAsync(long itemId, string? subject, string? bodyHtml, string? bodyText, IReadOnlyDictionary<string, string>? userFields, CancellationToken cancellationToken = default)
    {
        ServiceExecutionRules.RequirePositiveItemId(itemId);
        if (ServiceExecutionRules.CheckPolicy(policy, "update_item") is { } policyBlocked) return policyBlocked;

        // updatedFields names the changed groups in the result. An empty userFields dictionary
        // counts as no change, so a call carrying only {} gets the general error.
        var updatedFields = new List<string>();
        if (subject is not null) updatedFields.Add("subject");
        if (bodyHtml is not null || bodyText is not null) updatedFields.Add("body");
        if (userFields is { Count: > 0 }) updatedFields.Add("user_fields");
        if (updatedFields.Count == 0)
            return ErrorPayloads.General("update_item", "At least one of subject, body_html/body_text or user_fields is required.",
                "Pass the fields to change and retry.");

        try
        {
            var item = await client.Item.GetAsync(itemId, markAsReading: false, cancellationToken).AsNormalizedDictionaryAsync();
            // A missing or non-numeric Kind becomes -1 and goes through the same kind checks as
            // any other value.
            var kind = int.TryParse(item.GetValueOrDefault("Kind")?.ToString(), out var parsed) ? parsed : -1;
            // Every kind value from Email to Call inclusive is treated as a message item, so this
            // check depends on the order of those RpcItemKind values.
            if (kind is >= (int)RpcItemKind.Email and <= (int)RpcItemKind.Call)
                return ErrorPayloads.Unsupported("update_item", $"Item {itemId} is a message item (email, fax, letter, message or call); message items cannot be changed after they were created.",
                    "Only drafts of message items can be changed, with update_draft.");
            if (kind != NoteKind)
                return ErrorPayloads.Unsupported("update_item", $"Item {itemId} is not a note; update_item supports only kind=note for now.",
                    "Change tasks, appointments, contacts and files in GREYHOUND, or use the matching setter tools.");

            // The lock sits outside the inner try: if locking throws, control goes straight to the
            // outer catch and no unlock is sent for a lock that was never taken.
            _ = await lockClient.Item.LockAsync(itemId, cancellationToken).AsDictionaryAsync();
            try
            {
                // The merge starts from the complete loaded item, so PutAsync sends every existing
                // property back unchanged except those set here. Keys are matched ordinally, so
                // "Subject" must match the backend's casing exactly.
                var merged = new Dictionary<string, object?>(item, StringComparer.Ordinal);
                if (subject is not null) merged["Subject"] = subject;
                if (bodyHtml is not null || bodyText is not null)
                    DraftService.ApplyBody(merged, BackendItemPayload.BodyPropertyForKind(NoteKind)!, bodyHtml, bodyText);
                if (userFields is not null)
                    merged["UserFields"] = BackendItemPayload.MergeUserFields(merged.GetValueOrDefault("UserFields"), userFields, this.catalog);
                // ID is written last, so the requested id is always the one sent, whatever the
                // loaded item or the merge left in that key.
                merged["ID"] = itemId;

                var response = await client.Item.PutAsync(BackendResponse.AsApiPayload(merged), cancellationToken).AsDictionaryAsync();
                return MutationResult.Success(response, new[] { itemId }, new("kind", "note"), new("updated_fields", updatedFields));
            }
            finally
            {
                // CancellationToken.None lets the unlock go out even when the request was
                // cancelled. If the unlock throws, that exception replaces the put's result and is
                // converted by the outer catch.
                _ = await lockClient.Item.UnlockAsync(itemId, CancellationToken.None).AsDictionaryAsync();
            }
        }
        catch (Exception ex)
        {
            // Every exception type, cancellation included, ends up here as an error payload for
            // update_item.
            return ServiceExecutionRules.ConvertException("update_item", ex, "Review the GREYHOUND error message and correct the requested operation.");
        }
    }
}
