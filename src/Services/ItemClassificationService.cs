/*
 * Applies classification changes to backend items: state, user, group, topic, color, boolean
 * flags, the read flag and item contacts. Each public setter builds a single-item delegate and a
 * batch delegate, then passes both to ExecuteAsync. ExecuteAsync checks the access policy,
 * validates the ids, locks the items, runs one of the delegates and releases the locks in a
 * finally block. Contact changes go through ExecuteSingleAsync instead, which locks both the item
 * and the contact. Failures are turned into result dictionaries rather than thrown, so callers
 * check for an "error" key before they add resolved catalog names to the success result.
 */
using System.Globalization;
using System.Text.Json;
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Enrichment;
using Greyhound.Mcp.GreyhoundLib;
using Greyhound.Mcp.GreyhoundLib.Items;
using Greyhound.Mcp.Server;

namespace Greyhound.Mcp.Services;

public sealed class ItemClassificationService
{
    /// <summary>
    /// Takes and releases item locks around protected operations; the actual changes and the
    /// lock-state reads go through the classification client instead.
    /// </summary>
    private readonly IItemLockClient _lockClient;

    /// <summary>
    /// Performs the backend mutations and supplies lock data for ExecuteSingleAsync.
    /// </summary>
    private readonly IItemClassificationClient _classificationClient;

    /// <summary>
    /// Checked by tool name before any validation or backend call; a non-null denial is returned to
    /// the caller unchanged.
    /// </summary>
    private readonly ToolAccessPolicy _policy;
    /// <summary>
    /// Resolves caller-supplied references to numeric ids and maps ids back to display names for
    /// results.
    /// </summary>
    private readonly ReferenceCatalogAccessor _catalog;

    public ItemClassificationService(
        IItemLockClient lockClient,
        IItemClassificationClient classificationClient,
        ToolAccessPolicy policy,
        ReferenceCatalogAccessor? catalog = null)
    {
        _lockClient = lockClient;
        _classificationClient = classificationClient;
        _policy = policy;
        // A default accessor is created when none is injected, so later lookups never need a null
        // check on the catalog.
        _catalog = catalog ?? new ReferenceCatalogAccessor();
    }

    /// <summary>
    /// The state name is mapped by StateValue without regard to case, and the result echoes the
    /// caller's original string. For example, "Done" maps to 4, and "Done" is what appears under
    /// "state".
    /// </summary>
    public async Task<IReadOnlyDictionary<string, object?>> SetItemStateAsync(IReadOnlyList<long> itemIds, string state, string? remark = null, CancellationToken cancellationToken = default)
    {
        // StateValue runs before ExecuteAsync's try block, so a problem here is not converted into
        // an error result.
        var stateValue = (RpcItemState)StateValue(state);
        var raw = await ExecuteAsync("set_item_state", itemIds,
            ids => BackendResponse.AsDictionaryAsync<object>(_classificationClient.Item.SetStateAsync(ids[0], stateValue, remark, cancellationToken)),
            ids => BackendResponse.AsDictionaryAsync<object>(_classificationClient.Item.SetStateListAsync(ids, stateValue, remark, cancellationToken)), cancellationToken);
        return MutationResult.Success(raw, itemIds, KeyValuePair.Create<string, object?>("state", state));
    }

    public async Task<IReadOnlyDictionary<string, object?>> SetItemUserAsync(IReadOnlyList<long> itemIds, object? user, string? remark = null, CancellationToken cancellationToken = default)
    {
        // Null, blank or zero becomes 0L, which the backend receives as a clear request; any other
        // value is resolved through the catalog.
        var resolved = ResolveOrClear("user", user);
        var raw = await ExecuteAsync("set_item_user", itemIds,
            ids => BackendResponse.AsDictionaryAsync<object>(_classificationClient.Item.SetUserAsync(ids[0], resolved, remark, cancellationToken)),
            ids => BackendResponse.AsDictionaryAsync<object>(_classificationClient.Item.SetUserListAsync(ids, resolved, remark, cancellationToken)), cancellationToken);
        // Returns failures as they are, so no id conversion or name lookup runs on an error
        // result.
        if (raw.ContainsKey("error")) return raw;
        // The resolved value is an object, either 0L or the catalog's id, so it is converted
        // before comparison and lookup.
        var id = Convert.ToInt64(resolved, CultureInfo.InvariantCulture);
        // The catalog is keyed by the id's invariant-culture string. If resolution gives 42 and
        // "42" is absent, the name falls back to the caller's value via ToString. A non-zero id
        // implies user was not null, because null always clears.
        var name = id == 0 ? null : _catalog.UserLogins.GetValueOrDefault(id.ToString(CultureInfo.InvariantCulture)) ?? user!.ToString();
        // A cleared user is reported with both id and name null rather than 0.
        return MutationResult.Success(raw, itemIds,
            KeyValuePair.Create<string, object?>("user_id", id == 0 ? null : id),
            KeyValuePair.Create<string, object?>("user_name", name));
    }

    public async Task<IReadOnlyDictionary<string, object?>> SetItemGroupAsync(IReadOnlyList<long> itemIds, object? group, string? remark = null, CancellationToken cancellationToken = default)
    {
        // Follows the same resolve, execute and name-lookup sequence as SetItemUserAsync, using
        // the Groups catalog.
        var resolved = ResolveOrClear("group", group);
        var raw = await ExecuteAsync("set_item_group", itemIds,
            ids => BackendResponse.AsDictionaryAsync<object>(_classificationClient.Item.SetGroupAsync(ids[0], resolved, remark, cancellationToken)),
            ids => BackendResponse.AsDictionaryAsync<object>(_classificationClient.Item.SetGroupListAsync(ids, resolved, remark, cancellationToken)), cancellationToken);
        if (raw.ContainsKey("error")) return raw;
        var id = Convert.ToInt64(resolved, CultureInfo.InvariantCulture);
        var name = id == 0 ? null : _catalog.Groups.GetValueOrDefault(id.ToString(CultureInfo.InvariantCulture)) ?? group!.ToString();
        return MutationResult.Success(raw, itemIds,
            KeyValuePair.Create<string, object?>("group_id", id == 0 ? null : id),
            KeyValuePair.Create<string, object?>("group_name", name));
    }

    public async Task<IReadOnlyDictionary<string, object?>> SetItemTopicAsync(IReadOnlyList<long> itemIds, object? topic, string? remark = null, CancellationToken cancellationToken = default)
    {
        // Follows the same pattern as SetItemUserAsync, with names taken from the Topics catalog.
        var resolved = ResolveOrClear("topic", topic);
        var raw = await ExecuteAsync("set_item_topic", itemIds,
            ids => BackendResponse.AsDictionaryAsync<object>(_classificationClient.Item.SetTopicAsync(ids[0], resolved, remark, cancellationToken)),
            ids => BackendResponse.AsDictionaryAsync<object>(_classificationClient.Item.SetTopicListAsync(ids, resolved, remark, cancellationToken)), cancellationToken);
        if (raw.ContainsKey("error")) return raw;
        var id = Convert.ToInt64(resolved, CultureInfo.InvariantCulture);
        var name = id == 0 ? null : _catalog.Topics.GetValueOrDefault(id.ToString(CultureInfo.InvariantCulture)) ?? topic!.ToString();
        return MutationResult.Success(raw, itemIds,
            KeyValuePair.Create<string, object?>("topic_id", id == 0 ? null : id),
            KeyValuePair.Create<string, object?>("topic_name", name));
    }

    public async Task<IReadOnlyDictionary<string, object?>> SetItemColorAsync(IReadOnlyList<long> itemIds, object? color, string? remark = null, CancellationToken cancellationToken = default)
    {
        // Follows the same pattern as SetItemUserAsync, with names taken from the Colors catalog.
        var resolved = ResolveOrClear("color", color);
        var raw = await ExecuteAsync("set_item_color", itemIds,
            ids => BackendResponse.AsDictionaryAsync<object>(_classificationClient.Item.SetColorAsync(ids[0], resolved, remark, cancellationToken)),
            ids => BackendResponse.AsDictionaryAsync<object>(_classificationClient.Item.SetColorListAsync(ids, resolved, remark, cancellationToken)), cancellationToken);
        if (raw.ContainsKey("error")) return raw;
        var id = Convert.ToInt64(resolved, CultureInfo.InvariantCulture);
        var name = id == 0 ? null : _catalog.Colors.GetValueOrDefault(id.ToString(CultureInfo.InvariantCulture)) ?? color!.ToString();
        return MutationResult.Success(raw, itemIds,
            KeyValuePair.Create<string, object?>("color_id", id == 0 ? null : id),
            KeyValuePair.Create<string, object?>("color_name", name));
    }

    /// <summary>
    /// Each boolean flag setter passes backend method groups to ExecuteFlagAsync, which derives the
    /// result key from the tool name.
    /// </summary>
    public Task<IReadOnlyDictionary<string, object?>> SetItemDoneAsync(IReadOnlyList<long> itemIds, bool value = true, string? remark = null, CancellationToken cancellationToken = default) =>
        ExecuteFlagAsync("set_item_done", itemIds, value, _classificationClient.Item.SetDoneAsync, _classificationClient.Item.SetDoneListAsync, remark, cancellationToken);

    public Task<IReadOnlyDictionary<string, object?>> SetItemWaitingAsync(IReadOnlyList<long> itemIds, bool value = true, string? remark = null, CancellationToken cancellationToken = default) =>
        ExecuteFlagAsync("set_item_waiting", itemIds, value, _classificationClient.Item.SetWaitingAsync, _classificationClient.Item.SetWaitingListAsync, remark, cancellationToken);

    public Task<IReadOnlyDictionary<string, object?>> SetItemTrashAsync(IReadOnlyList<long> itemIds, bool value = true, string? remark = null, CancellationToken cancellationToken = default) =>
        ExecuteFlagAsync("set_item_trash", itemIds, value, _classificationClient.Item.SetTrashAsync, _classificationClient.Item.SetTrashListAsync, remark, cancellationToken);

    public Task<IReadOnlyDictionary<string, object?>> SetItemEscalatedAsync(IReadOnlyList<long> itemIds, bool value = true, string? remark = null, CancellationToken cancellationToken = default) =>
        ExecuteFlagAsync("set_item_escalated", itemIds, value, _classificationClient.Item.SetEscalatedAsync, _classificationClient.Item.SetEscalatedListAsync, remark, cancellationToken);

    public Task<IReadOnlyDictionary<string, object?>> SetItemSpamAsync(IReadOnlyList<long> itemIds, bool value = true, string? remark = null, CancellationToken cancellationToken = default) =>
        ExecuteFlagAsync("set_item_spam", itemIds, value, _classificationClient.Item.SetSpamAsync, _classificationClient.Item.SetSpamListAsync, remark, cancellationToken);

    /// <summary>
    /// Runs with protectedOperation false, so no locks are taken. Unlike the other flags, the
    /// result carries no key echoing the value.
    /// </summary>
    public Task<IReadOnlyDictionary<string, object?>> SetItemReadAsync(IReadOnlyList<long> itemIds, bool value = true, string? remark = null, CancellationToken cancellationToken = default) =>
        ExecuteAsync("set_item_read", itemIds,
            ids => BackendResponse.AsDictionaryAsync<object>(_classificationClient.Item.SetReadAsync(ids[0], value, remark, cancellationToken)),
            ids => BackendResponse.AsDictionaryAsync<object>(_classificationClient.Item.SetReadListAsync(ids, value, remark, cancellationToken)), cancellationToken, protectedOperation: false);

    /// <summary>
    /// Wraps the id in a one-element list, so it takes the single-item lock path of the list
    /// overload.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, object?>> SetItemColorAsync(long itemId, object? color, string? remark = null, CancellationToken cancellationToken = default) =>
        await SetItemColorAsync([itemId], color, remark, cancellationToken);

    /// <summary>
    /// The optional kind and document flags are passed to the backend as given, nulls included, and
    /// echoed in the success result.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, object?>> AddItemContactAsync(
        long itemId, long contactId, int? kind = null, bool? setDocumentSenderFlag = null,
        bool? setDocumentReceiverFlag = null, string? remark = null, CancellationToken cancellationToken = default)
    {
        var raw = await ExecuteSingleAsync("add_item_contact", itemId, contactId,
            id => BackendResponse.AsDictionaryAsync<object>(
                _classificationClient.Item.AddClassifiedAsync(
                    id, contactId, kind, setDocumentSenderFlag, setDocumentReceiverFlag, remark, cancellationToken)),
            cancellationToken);
        if (raw.ContainsKey("error")) return raw;
        return MutationResult.Success(
            raw,
            [itemId],
            KeyValuePair.Create<string, object?>("contact_id", contactId),
            KeyValuePair.Create<string, object?>("kind", kind),
            KeyValuePair.Create<string, object?>("set_document_sender", setDocumentSenderFlag),
            KeyValuePair.Create<string, object?>("set_document_receiver", setDocumentReceiverFlag));
    }

    public async Task<IReadOnlyDictionary<string, object?>> DeleteItemContactAsync(
        long itemId, long contactId, string? remark = null, CancellationToken cancellationToken = default)
    {
        // Shares the dual locking of ExecuteSingleAsync, but the backend call only needs the item
        // id, contact id and remark.
        var raw = await ExecuteSingleAsync("delete_item_contact", itemId, contactId,
            id => BackendResponse.AsDictionaryAsync<object>(
                _classificationClient.Item.DeleteClassifiedAsync(id, contactId, remark, cancellationToken)),
            cancellationToken);
        if (raw.ContainsKey("error")) return raw;
        return MutationResult.Success(raw, [itemId], KeyValuePair.Create<string, object?>("contact_id", contactId));
    }

    /// <summary>
    /// contactId is used only for validation and locking; the operation delegate receives itemId
    /// alone.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, object?>> ExecuteSingleAsync(
        string tool,
        long itemId,
        long contactId,
        Func<long, Task<IReadOnlyDictionary<string, object?>>> operation,
        CancellationToken cancellationToken)
    {
        // Records only the locks this call took, so the finally block never releases a lock that
        // was already held beforehand.
        var acquiredLocks = new List<long>();
        try
        {
            // Unlike ExecuteAsync, this applies no protectedOperation switch; every contact change
            // is treated as protected.
            var denied = ServiceExecutionRules.CheckPolicy(_policy, tool, false);
            if (denied is not null) return denied;
            ServiceExecutionRules.RequirePositiveItemId(itemId);
            ServiceExecutionRules.RequirePositiveItemId(contactId);

            // Distinct locks a shared id once, and ascending order keeps the lock order consistent
            // between calls. For item 9 and contact 5, the code locks 5 then 9 and unlocks 9 then
            // 5.
            foreach (var id in new[] { itemId, contactId }.Distinct().OrderBy(id => id))
            {
                var lockData = await _classificationClient.Item.GetLockDataAsync(id, cancellationToken);
                // A missing lock-data value leaves lockState null, which is treated like 0 and
                // leads to a lock attempt.
                var lockState = lockData.Value?.LockState;
                // Any non-zero lock state skips the id entirely, so it is neither locked nor later
                // unlocked by this call.
                if (lockState.HasValue && lockState.Value != 0)
                    continue;
                await BackendResponse.AsDictionaryAsync<object>(
                    _lockClient.Item.LockAsync(id, cancellationToken));
                // Added only after LockAsync returns, so an id whose lock call threw is not
                // unlocked in the finally block.
                acquiredLocks.Add(id);
            }

            var raw = await operation(itemId);
            return MutationResult.Success(raw, [itemId]);
        }
        catch (Exception ex)
        {
            // Covers denial-free failures such as id validation, lock calls and the operation
            // itself, turning each into a tool-specific error result.
            return ServiceExecutionRules.ConvertException(tool, ex,
                "Review the GREYHOUND error message and correct the requested operation.");
        }
        finally
        {
            // Releases locks in reverse order of acquisition and uses CancellationToken.None, so a
            // cancelled request still gives up its locks.
            for (var index = acquiredLocks.Count - 1; index >= 0; index--)
            {
                await BackendResponse.AsDictionaryAsync<object>(
                    _lockClient.Item.UnlockAsync(acquiredLocks[index], CancellationToken.None));
            }
        }
    }

    /// <summary>
    /// Adapts backend methods with nullable parameters to ExecuteAsync's delegate shape, binding
    /// the flag value and remark.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, object?>> ExecuteFlagAsync(string tool, IReadOnlyList<long> itemIds, bool value, Func<long?, bool?, string?, CancellationToken, Task<RpcResponse<object>>> singleOperation, Func<IReadOnlyList<long>, bool?, string?, CancellationToken, Task<RpcResponse<object>>> batch, string? remark, CancellationToken cancellationToken)
    {
        var raw = await ExecuteAsync(tool, itemIds,
            ids => BackendResponse.AsDictionaryAsync<object>(singleOperation(ids[0], value, remark, cancellationToken)),
            ids => BackendResponse.AsDictionaryAsync<object>(batch(ids, value, remark, cancellationToken)), cancellationToken);
        // The key is the tool name minus its 9-character prefix; for example, "set_item_done"
        // yields "done".
        return MutationResult.Success(raw, itemIds, KeyValuePair.Create<string, object?>(tool["set_item_".Length..], value));
    }

    private async Task<IReadOnlyDictionary<string, object?>> ExecuteAsync(string tool, IReadOnlyList<long> itemIds, Func<IReadOnlyList<long>, Task<IReadOnlyDictionary<string, object?>>> single, Func<IReadOnlyList<long>, Task<IReadOnlyDictionary<string, object?>>> batch, CancellationToken cancellationToken, bool protectedOperation = true)
    {
        try
        {
            // The policy runs before validation, so a denied tool returns its denial even for
            // invalid ids.
            var denied = ServiceExecutionRules.CheckPolicy(_policy, tool, false);
            if (denied is not null) return denied;
            // Validation sits inside the try block, so its failure becomes a converted error
            // result.
            ServiceExecutionRules.RequirePositiveItemIds(itemIds);
            if (!protectedOperation)
            {
                // A count of one uses the single delegate; any other count goes to the batch
                // delegate.
                var raw = itemIds.Count == 1 ? await single(itemIds) : await batch(itemIds);
                return MutationResult.Success(raw, itemIds);
            }

            if (itemIds.Count == 1)
            {
                // The lock is taken before the inner try, so if LockAsync throws, no unlock is
                // attempted for it.
                await BackendResponse.AsDictionaryAsync<object>(_lockClient.Item.LockAsync(itemIds[0], cancellationToken));
                try
                {
                    var raw = await single(itemIds);
                    return MutationResult.Success(raw, itemIds);
                }
                finally
                {
                    // The unlock ignores the caller's token, so cancellation during the operation
                    // does not leave the item locked.
                    await BackendResponse.AsDictionaryAsync<object>(
                        _lockClient.Item.UnlockAsync(itemIds[0], CancellationToken.None));
                }
            }

            // The whole list is locked in one call and later released in one call, matching the
            // single batch operation.
            await BackendResponse.AsDictionaryAsync<object>(_lockClient.Item.LockListAsync(itemIds, cancellationToken));
            try
            {
                var raw = await batch(itemIds);
                return MutationResult.Success(raw, itemIds);
            }
            finally
            {
                await BackendResponse.AsDictionaryAsync<object>(
                    _lockClient.Item.UnlockListAsync(itemIds, CancellationToken.None));
            }
        }
        catch (Exception ex)
        {
            return ServiceExecutionRules.ConvertException(tool, ex,
                "Review the GREYHOUND error message and correct the requested operation.");
        }
    }

    private object Resolve(string kind, object? value) =>
        ServiceExecutionRules.ResolveCatalogReference(kind, value, _catalog);

    /// <summary>
    /// Clear values are checked before catalog resolution, so null or blank input never reaches the
    /// resolver.
    /// </summary>
    private object ResolveOrClear(string kind, object? value) =>
        IsClearValue(value) ? 0L : Resolve(kind, value);

    /// <summary>
    /// Treats null, blank or whitespace strings, and integer zero as clear requests, whether the
    /// value is raw or a JsonElement. A JSON number that does not fit Int64, such as 1.5, falls
    /// through to false and is resolved normally.
    /// </summary>
    private static bool IsClearValue(object? value) => value switch
    {
        null => true,
        JsonElement element when element.ValueKind == JsonValueKind.String =>
            string.IsNullOrWhiteSpace(element.GetString()),
        JsonElement element when element.ValueKind == JsonValueKind.Number &&
            element.TryGetInt64(out var number) => number == 0,
        int integer => integer == 0,
        long longValue => longValue == 0,
        string text => string.IsNullOrWhiteSpace(text),
        _ => false
    };

    /// <summary>
    /// Known names are matched after lowercasing. Other strings are parsed as integers and passed
    /// through as they are, and anything unparsable becomes 0, the same code as "open". For
    /// example, "Forward" gives 5, "7" gives 7, and "closed" gives 0.
    /// </summary>
    private static int StateValue(string state) => state.ToLowerInvariant() switch
    {
        "open" => 0,
        "new" => 1,
        "question" => 2,
        "answer" => 3,
        "done" => 4,
        "forward" => 5,
        "draft" => 6,
        "rejected" => 7,
        _ when int.TryParse(state, out var value) => value,
        _ => 0
    };
}
