/*
 * Applies item metadata changes (remarks and user field values) through one guarded path. Each
 * public method validates the item IDs and resolves field names against the reference catalog. It
 * then hands ExecuteProtectedAsync a delegate that calls the backend for one item, plus a list
 * call in the single-field variant. ExecuteProtectedAsync checks the tool access policy, runs the
 * call inside the lock workflow and converts exceptions into results. The public method returns
 * error results unchanged and wraps successful ones again with tool-specific fields.
 */
using System.Globalization;
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Enrichment;
using Greyhound.Mcp.GreyhoundLib.Items;
using Greyhound.Mcp.Server;

namespace Greyhound.Mcp.Services;

public sealed record AddRemarkRequest(long ItemId, string Remark);
public sealed record SetItemUserFieldRequest(IReadOnlyList<long> ItemIds, string FieldName, string Value, string? Remark = null);
public sealed record SetItemUserFieldsRequest(long ItemId, IReadOnlyDictionary<string, string> Fields, string? Remark = null);

public sealed class MetadataService(IItemLockClient lockClient, IItemMetadataClient metadataClient, ToolAccessPolicy policy, ReferenceCatalogAccessor? catalog = null)
{
    private readonly IItemMetadataClient client = metadataClient;
    private readonly ToolAccessPolicy policy = policy;
    /// <summary>
    /// Falls back to a new accessor when none is injected, so field-name resolution always has an
    /// object to query.
    /// </summary>
    private readonly ReferenceCatalogAccessor catalog = catalog ?? new ReferenceCatalogAccessor();
    /// <summary>
    /// Every backend mutation in this class runs through this workflow, which receives the item IDs
    /// together with the single and batch delegates.
    /// </summary>
    private readonly LockWorkflow locks = new(lockClient);

    public async Task<IReadOnlyDictionary<string, object?>> AddRemarkAsync(AddRemarkRequest request, CancellationToken cancellationToken = default)
    {
        // Validation happens outside the try block in ExecuteProtectedAsync, so any exception it
        // raises reaches the caller instead of becoming an error result.
        ValidateItemIds(new[] { request.ItemId });
        var result = await ExecuteProtectedAsync(
            "add_remark",
            new[] { request.ItemId },
            async itemId => await BackendResponse.AsDictionaryAsync(client.Item.AddRemarkAsync(itemId, request.Remark, cancellationToken)),
            cancellationToken);
        // A result with an "error" key is returned as is; otherwise the success result is wrapped
        // once more with the remark_added flag.
        return result.ContainsKey("error")
            ? result
            : MutationResult.Success(result, new[] { request.ItemId }, new KeyValuePair<string, object?>("remark_added", true));
    }

    public async Task<IReadOnlyDictionary<string, object?>> SetItemUserFieldAsync(SetItemUserFieldRequest request, CancellationToken cancellationToken = default)
    {
        ValidateItemIds(request.ItemIds);
        // The field name is resolved once, before any lock is taken, and the same reference is
        // used for every item ID in the request.
        var field = ResolveUserField(request.FieldName);
        // Only this tool passes a real batch delegate that sends all IDs in one list call, so the
        // lock workflow can take either path here.
        var result = await ExecuteProtectedAsync(
            "set_item_userfield",
            request.ItemIds,
            async itemId => await BackendResponse.AsDictionaryAsync(client.Item.SetUserFieldAsync(itemId, field, request.Value, request.Remark, cancellationToken)),
            async itemIds => await BackendResponse.AsDictionaryAsync(client.Item.SetUserFieldListAsync(itemIds, field, request.Value, request.Remark, cancellationToken)),
            cancellationToken);
        // field_id reports the resolved reference converted to a 64-bit integer with the invariant
        // culture; name and value are echoed as the caller sent them.
        return result.ContainsKey("error")
            ? result
            : MutationResult.Success(result, request.ItemIds,
                new KeyValuePair<string, object?>("field_id", Convert.ToInt64(field, CultureInfo.InvariantCulture)),
                new KeyValuePair<string, object?>("field_name", request.FieldName),
                new KeyValuePair<string, object?>("value", request.Value));
    }

    public async Task<IReadOnlyDictionary<string, object?>> SetItemUserFieldsAsync(SetItemUserFieldsRequest request, CancellationToken cancellationToken = default)
    {
        ValidateItemIds(new[] { request.ItemId });
        // All names are resolved before the call, but the response echoes the caller's original
        // name-to-value dictionary, not the resolved form.
        var fields = BackendItemPayload.ResolveUserFields(request.Fields, this.catalog);
        var result = await ExecuteProtectedAsync(
            "set_item_userfields",
            new[] { request.ItemId },
            async itemId => await BackendResponse.AsDictionaryAsync(client.Item.SetUserFieldsAsync(itemId, fields, request.Remark, cancellationToken)),
            cancellationToken);
        return result.ContainsKey("error")
            ? result
            : MutationResult.Success(result, new[] { request.ItemId }, new KeyValuePair<string, object?>("fields", request.Fields));
    }

    /// <summary>
    /// Overload for tools without a list endpoint: its batch delegate always throws, and since that
    /// happens inside the other overload's try block, it comes back as a converted result.
    /// </summary>
    private Task<IReadOnlyDictionary<string, object?>> ExecuteProtectedAsync(
        string tool,
        IReadOnlyList<long> itemIds,
        Func<long, Task<IReadOnlyDictionary<string, object?>>> single,
        CancellationToken cancellationToken)
        => this.ExecuteProtectedAsync(tool, itemIds, single, _ => throw new InvalidOperationException("Batch operation is not supported."), cancellationToken);

    private async Task<IReadOnlyDictionary<string, object?>> ExecuteProtectedAsync(
        string tool,
        IReadOnlyList<long> itemIds,
        Func<long, Task<IReadOnlyDictionary<string, object?>>> single,
        Func<IReadOnlyList<long>, Task<IReadOnlyDictionary<string, object?>>> batch,
        CancellationToken cancellationToken)
    {
        try
        {
            // A non-null result means the policy refuses this tool; returning it here means no
            // lock is taken and the backend is never called.
            var blocked = ServiceExecutionRules.CheckPolicy(this.policy, tool, false);
            if (blocked is not null)
            {
                return blocked;
            }
            var result = await locks.ExecuteAsync(itemIds, single, batch, cancellationToken);
            // The backend response is wrapped with the item IDs; the public methods wrap this
            // result a second time with their own fields.
            return MutationResult.Success(result, itemIds);
        }
        catch (Exception ex)
        {
            // Every exception from the policy check, lock workflow or backend call, cancellation
            // included, goes to ConvertException with the tool name and a fixed hint, and its
            // result replaces the normal one.
            return ServiceExecutionRules.ConvertException(tool, ex, "Review the GREYHOUND error message and correct the requested operation.");
        }
    }

    private object ResolveUserField(string fieldName)
        => ServiceExecutionRules.ResolveCatalogReference("user_field", fieldName, catalog);

    private static void ValidateItemIds(IReadOnlyList<long> itemIds) => ServiceExecutionRules.RequirePositiveItemIds(itemIds);
}
