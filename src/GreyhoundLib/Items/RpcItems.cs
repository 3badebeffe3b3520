/*
 * Exposes the item remote calls as typed methods that all funnel into the private Call helper.
 * Call hands a fixed method name, an argument object and the cancellation token to the injected
 * IRpcCaller and returns its task unawaited. Most single-item setters have a List twin that sends
 * IDs instead of ID. The shared helpers SetAsync, SetReferenceAsync and SetValueAsync build one
 * argument shape for both forms and leave the unused key null. Several calls accept either a typed
 * model or a raw JsonElement for the same remote method. No state is kept beyond the caller.
 */
using System.Text.Json;
using Greyhound.Mcp.GreyhoundLib.Shared;

namespace Greyhound.Mcp.GreyhoundLib.Items;

public sealed class RpcItems
{
    /// <summary>
    /// Sole dependency, assigned once in the constructor; every call, including those built by the
    /// private helpers, goes through it.
    /// </summary>
    private readonly IRpcCaller _caller;

    public RpcItems(
        IRpcCaller caller
    )
    {
        _caller = caller;
    }

    /// <summary>
    /// Both parameters default to null, so a call with no arguments still passes an argument
    /// object, with ID and MarkAsReading set to null; the result is an RpcDetailedItem, whereas the
    /// list calls return RpcListItem rows.
    /// </summary>
    public Task<RpcResponse<RpcDetailedItem>> GetAsync(
        long? id = null,
        bool? markAsReading = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<RpcDetailedItem>("RpcItems_Get", new
        {
            ID = id,
            MarkAsReading = markAsReading
        }, cancellationToken);
    }

    /// <summary>
    /// The response type, RpcAttachmentItem, holds name, content type, size and revision but no
    /// content bytes.
    /// </summary>
    public Task<RpcResponse<IReadOnlyList<RpcAttachmentItem>>> GetAttachmentListAsync(
        long? id = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<IReadOnlyList<RpcAttachmentItem>>("RpcItems_GetAttachmentList", new
        {
            ID = id
        }, cancellationToken);
    }

    /// <summary>
    /// Typed form of RpcItems_GetList, in which every argument may be null; userFields and
    /// orderUserFieldRef are sent only by this overload, while Limit is sent only by the
    /// JsonElement overload below.
    /// </summary>
    public Task<RpcResponse<IReadOnlyList<RpcListItem>>> GetListAsync(
        RpcItemFilter? filter = null,
        RpcItemOrderBy? orderBy = null,
        RpcItemOrderDirection? orderDirection = null,
        int? offset = null,
        long? listValues = null,
        IReadOnlyList<long>? userFields = null,
        long? orderUserFieldRef = null,
        int? listValuesEx = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<IReadOnlyList<RpcListItem>>("RpcItems_GetList", new
        {
            Filter = filter,
            OrderBy = orderBy,
            OrderDirection = orderDirection,
            Offset = offset,
            ListValues = listValues,
            UserFields = userFields,
            OrderUserFieldRef = orderUserFieldRef,
            ListValuesEx = listValuesEx
        }, cancellationToken);
    }

    /// <summary>
    /// Raw form of the same remote call: the filter is a JsonElement passed on as given, and
    /// orderBy and orderDirection are plain ints rather than the RpcItemOrderBy and
    /// RpcItemOrderDirection types. Example: offset 50 with limit 25 gives Offset = 50 and Limit =
    /// 25, and a null limit is still included as Limit = null.
    /// </summary>
    public Task<RpcResponse<IReadOnlyList<RpcListItem>>> GetListAsync(
        JsonElement filter,
        long listValues,
        int listValuesEx,
        int offset,
        int orderBy,
        int orderDirection,
        int? limit = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<IReadOnlyList<RpcListItem>>("RpcItems_GetList", new
        {
            Filter = filter,
            ListValues = listValues,
            ListValuesEx = listValuesEx,
            Offset = offset,
            OrderBy = orderBy,
            OrderDirection = orderDirection,
            Limit = limit
        }, cancellationToken);
    }

    /// <summary>
    /// Returns the same RpcListItem rows as GetListAsync, but selected by one item ID instead of a
    /// filter; includeReferredItem is passed through as given.
    /// </summary>
    public Task<RpcResponse<IReadOnlyList<RpcListItem>>> GetThreadListAsync(
        long? id = null,
        long? listValues = null,
        IReadOnlyList<long>? userFields = null,
        bool? includeReferredItem = null,
        int? listValuesEx = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<IReadOnlyList<RpcListItem>>("RpcItems_GetThreadList", new
        {
            ID = id,
            ListValues = listValues,
            UserFields = userFields,
            IncludeReferredItem = includeReferredItem,
            ListValuesEx = listValuesEx
        }, cancellationToken);
    }

    public Task<RpcResponse<IReadOnlyList<RpcReminderItem>>> GetReminderListAsync(
        CancellationToken cancellationToken = default
    )
    {
        // Takes no arguments, so null is passed as the argument object rather than an empty
        // anonymous object.
        return Call<IReadOnlyList<RpcReminderItem>>("RpcItems_GetReminderList", null, cancellationToken);
    }

    /// <summary>
    /// The number is sent as a string. The result is long?, so a null Value has to be handled by
    /// the caller of this method.
    /// </summary>
    public Task<RpcResponse<long?>> GetLastModifiedForTaskNumberAsync(
        string? number = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<long?>("RpcItems_GetLastModifiedForTaskNumber", new { Number = number }, cancellationToken);
    }

    /// <summary>
    /// Returns the new item's ID as long?, which can be null; createLocked travels beside Item in
    /// the same argument object, and a null item is still sent as Item = null.
    /// </summary>
    public Task<RpcResponse<long?>> NewAsync(
        RpcDetailedItem? item = null,
        bool? createLocked = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<long?>("RpcItems_New", new
        {
            Item = item,
            CreateLocked = createLocked
        }, cancellationToken);
    }

    /// <summary>
    /// JsonElement is a struct, so this overload has no null default and the item is required; its
    /// JSON goes out without being mapped through RpcDetailedItem.
    /// </summary>
    public Task<RpcResponse<long?>> NewAsync(
        JsonElement item,
        bool? createLocked = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<long?>("RpcItems_New", new
        {
            Item = item,
            CreateLocked = createLocked
        }, cancellationToken);
    }

    /// <summary>
    /// The response is typed object, so callers get only the response wrapper and no typed result.
    /// </summary>
    public Task<RpcResponse<object>> PutAsync(
        RpcDetailedItem? item = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<object>("RpcItems_Put", new { Item = item }, cancellationToken);
    }

    public Task<RpcResponse<object>> PutAsync(
        JsonElement item,
        CancellationToken cancellationToken = default
    )
    {
        return Call<object>("RpcItems_Put", new { Item = item }, cancellationToken);
    }

    /// <summary>
    /// id defaults to null, so DeleteAsync() with no arguments still issues RpcItems_Delete, with
    /// ID = null.
    /// </summary>
    public Task<RpcResponse<object>> DeleteAsync(
        long? id = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<object>("RpcItems_Delete", new { ID = id }, cancellationToken);
    }

    /// <summary>
    /// Sends the item ID together with a second item reference, itemRef; kind is a bare int, and
    /// the two flags and the remark are passed through as given, all defaulting to null.
    /// </summary>
    public Task<RpcResponse<object>> AddClassifiedAsync(
        long? id = null,
        long? itemRef = null,
        int? kind = null,
        bool? setDocumentSenderFlag = null,
        bool? setDocumentReceiverFlag = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<object>("RpcItems_AddClassified", new
        {
            ID = id,
            ItemRef = itemRef,
            Kind = kind,
            SetDocumentSenderFlag = setDocumentSenderFlag,
            SetDocumentReceiverFlag = setDocumentReceiverFlag,
            Remark = remark
        }, cancellationToken);
    }

    /// <summary>
    /// Takes the same ID and ItemRef pair as AddClassifiedAsync plus a remark, but no kind and no
    /// flags.
    /// </summary>
    public Task<RpcResponse<object>> DeleteClassifiedAsync(
        long? id = null,
        long? itemRef = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<object>("RpcItems_DeleteClassified", new
        {
            ID = id,
            ItemRef = itemRef,
            Remark = remark
        }, cancellationToken);
    }

    /// <summary>
    /// The lock methods build their own argument objects, so LockAsync sends only ID and
    /// LockListAsync sends only IDs, whereas the Set helpers include both keys.
    /// </summary>
    public Task<RpcResponse<object>> LockAsync(
        long? id = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<object>("RpcItems_Lock", new { ID = id }, cancellationToken);
    }

    public Task<RpcResponse<RpcLockData>> GetLockDataAsync(
        long? id = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<RpcLockData>("RpcItems_GetLockData", new { ID = id }, cancellationToken);
    }

    public Task<RpcResponse<object>> LockListAsync(
        IReadOnlyList<long>? ids = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<object>("RpcItems_LockList", new { IDs = ids }, cancellationToken);
    }

    public Task<RpcResponse<object>> UnlockAsync(
        long? id = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<object>("RpcItems_Unlock", new { ID = id }, cancellationToken);
    }

    public Task<RpcResponse<object>> UnlockListAsync(
        IReadOnlyList<long>? ids = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<object>("RpcItems_UnlockList", new { IDs = ids }, cancellationToken);
    }

    /// <summary>
    /// topicRef and colorRef are typed object, so any value, such as a long ID, is placed in the
    /// argument object unchanged; textBlockRef, by contrast, is a long?.
    /// </summary>
    public Task<RpcResponse<object>> SetQuestionExAsync(
        long? id = null,
        object? topicRef = null,
        object? colorRef = null,
        long? textBlockRef = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<object>("RpcItems_SetQuestionEx", new
        {
            ID = id,
            TopicRef = topicRef,
            ColorRef = colorRef,
            TextBlockRef = textBlockRef,
            Remark = remark
        }, cancellationToken);
    }

    /// <summary>
    /// Single-item form: passes id and a null ids list to SetAsync, so the arguments carry ID = id
    /// and IDs = null.
    /// </summary>
    public Task<RpcResponse<object>> SetStateAsync(
        long? id = null,
        RpcItemState? state = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetAsync("RpcItems_SetState", id, null, state, remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetStateListAsync(
        IReadOnlyList<long>? ids = null,
        RpcItemState? state = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetAsync("RpcItems_SetStateList", null, ids, state, remark, cancellationToken);
    }

    /// <summary>
    /// Uses SetReferenceAsync with the key name UserRef; for example, id 7 and userRef 3 give ID =
    /// 7, IDs = null, UserRef = 3, Remark = remark. The group, topic and color setters below follow
    /// the same pattern, each with their own key.
    /// </summary>
    public Task<RpcResponse<object>> SetUserAsync(
        long? id = null,
        object? userRef = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetReferenceAsync("RpcItems_SetUser", id, null, userRef, "UserRef", remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetUserListAsync(
        IReadOnlyList<long>? ids = null,
        object? userRef = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetReferenceAsync("RpcItems_SetUserList", null, ids, userRef, "UserRef", remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetGroupAsync(
        long? id = null,
        object? groupRef = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetReferenceAsync("RpcItems_SetGroup", id, null, groupRef, "GroupRef", remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetGroupListAsync(
        IReadOnlyList<long>? ids = null,
        object? groupRef = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetReferenceAsync("RpcItems_SetGroupList", null, ids, groupRef, "GroupRef", remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetTopicAsync(
        long? id = null,
        object? topicRef = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetReferenceAsync("RpcItems_SetTopic", id, null, topicRef, "TopicRef", remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetTopicListAsync(
        IReadOnlyList<long>? ids = null,
        object? topicRef = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetReferenceAsync("RpcItems_SetTopicList", null, ids, topicRef, "TopicRef", remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetColorAsync(
        long? id = null,
        object? colorRef = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetReferenceAsync("RpcItems_SetColor", id, null, colorRef, "ColorRef", remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetColorListAsync(
        IReadOnlyList<long>? ids = null,
        object? colorRef = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetReferenceAsync("RpcItems_SetColorList", null, ids, colorRef, "ColorRef", remark, cancellationToken);
    }

    /// <summary>
    /// The Done, Waiting, Trash, Escalated, Spam and Read setters all go through SetValueAsync,
    /// each in a single and a List form; value defaults to null, so omitting it passes Value = null
    /// rather than false.
    /// </summary>
    public Task<RpcResponse<object>> SetDoneAsync(
        long? id = null,
        bool? value = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetValueAsync("RpcItems_SetDone", id, null, value, remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetDoneListAsync(
        IReadOnlyList<long>? ids = null,
        bool? value = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetValueAsync("RpcItems_SetDoneList", null, ids, value, remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetWaitingAsync(
        long? id = null,
        bool? value = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetValueAsync("RpcItems_SetWaiting", id, null, value, remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetWaitingListAsync(
        IReadOnlyList<long>? ids = null,
        bool? value = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetValueAsync("RpcItems_SetWaitingList", null, ids, value, remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetTrashAsync(
        long? id = null,
        bool? value = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetValueAsync("RpcItems_SetTrash", id, null, value, remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetTrashListAsync(
        IReadOnlyList<long>? ids = null,
        bool? value = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetValueAsync("RpcItems_SetTrashList", null, ids, value, remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetEscalatedAsync(
        long? id = null,
        bool? value = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetValueAsync("RpcItems_SetEscalated", id, null, value, remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetEscalatedListAsync(
        IReadOnlyList<long>? ids = null,
        bool? value = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetValueAsync("RpcItems_SetEscalatedList", null, ids, value, remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetSpamAsync(
        long? id = null,
        bool? value = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetValueAsync("RpcItems_SetSpam", id, null, value, remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetSpamListAsync(
        IReadOnlyList<long>? ids = null,
        bool? value = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetValueAsync("RpcItems_SetSpamList", null, ids, value, remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetReadAsync(
        long? id = null,
        bool? value = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetValueAsync("RpcItems_SetRead", id, null, value, remark, cancellationToken);
    }

    public Task<RpcResponse<object>> SetReadListAsync(
        IReadOnlyList<long>? ids = null,
        bool? value = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return SetValueAsync("RpcItems_SetReadList", null, ids, value, remark, cancellationToken);
    }

    /// <summary>
    /// The number is a string and allItemsInTask travels with it, so this method builds its own
    /// argument object containing ID but no IDs key; the List form below does the reverse.
    /// </summary>
    public Task<RpcResponse<object>> SetNumberAsync(
        long? id = null,
        string? value = null,
        bool? allItemsInTask = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<object>("RpcItems_SetNumber", new
        {
            ID = id,
            Value = value,
            AllItemsInTask = allItemsInTask,
            Remark = remark
        }, cancellationToken);
    }

    public Task<RpcResponse<object>> SetNumberListAsync(
        IReadOnlyList<long>? ids = null,
        string? value = null,
        bool? allItemsInTask = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<object>("RpcItems_SetNumberList", new
        {
            IDs = ids,
            Value = value,
            AllItemsInTask = allItemsInTask,
            Remark = remark
        }, cancellationToken);
    }

    /// <summary>
    /// Sends only ID and Remark, so the remark is the whole change this call carries.
    /// </summary>
    public Task<RpcResponse<object>> AddRemarkAsync(
        long? id = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<object>("RpcItems_AddRemark", new { ID = id, Remark = remark }, cancellationToken);
    }

    /// <summary>
    /// fieldRef is typed object and value is a string, both passed unchanged; SetUserFieldsAsync
    /// instead takes a list of RpcUserFieldItem for one item.
    /// </summary>
    public Task<RpcResponse<object>> SetUserFieldAsync(
        long? id = null,
        object? fieldRef = null,
        string? value = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<object>("RpcItems_SetUserField", new
        {
            ID = id,
            FieldRef = fieldRef,
            Value = value,
            Remark = remark
        }, cancellationToken);
    }

    public Task<RpcResponse<object>> SetUserFieldListAsync(
        IReadOnlyList<long>? ids = null,
        object? fieldRef = null,
        string? value = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<object>("RpcItems_SetUserFieldList", new
        {
            IDs = ids,
            FieldRef = fieldRef,
            Value = value,
            Remark = remark
        }, cancellationToken);
    }

    /// <summary>
    /// The list is passed as given, so a null or empty userFields reaches the caller unchanged.
    /// </summary>
    public Task<RpcResponse<object>> SetUserFieldsAsync(
        long? id = null,
        IReadOnlyList<RpcUserFieldItem>? userFields = null,
        string? remark = null,
        CancellationToken cancellationToken = default
    )
    {
        return Call<object>("RpcItems_SetUserFields", new
        {
            ID = id,
            UserFields = userFields,
            Remark = remark
        }, cancellationToken);
    }

    /// <summary>
    /// Single funnel to IRpcCaller used by every public method and helper here, so changing it
    /// affects every item call.
    /// </summary>
    private Task<RpcResponse<T>> Call<T>(string method, object? arguments, CancellationToken cancellationToken)
    {
        return _caller.CallAsync<T>(method, arguments, cancellationToken);
    }

    /// <summary>
    /// Builds the ID, IDs, State, Remark shape for both state setters; both keys are always present
    /// and the unused one is null, so SetStateListAsync([1, 2], s) gives ID = null, IDs = [1, 2],
    /// State = s.
    /// </summary>
    private Task<RpcResponse<object>> SetAsync(
        string method,
        long? id,
        IReadOnlyList<long>? ids,
        RpcItemState? state,
        string? remark,
        CancellationToken cancellationToken
    )
    {
        return Call<object>(method, new
        {
            ID = id,
            IDs = ids,
            State = state,
            Remark = remark
        }, cancellationToken);
    }

    /// <summary>
    /// Uses a Dictionary rather than an anonymous object because the reference key name arrives at
    /// run time as referenceName, and anonymous type property names are fixed at compile time. For
    /// example, SetGroupAsync(5, 9) gives ID = 5, IDs = null, GroupRef = 9, Remark = null.
    /// </summary>
    private Task<RpcResponse<object>> SetReferenceAsync(
        string method,
        long? id,
        IReadOnlyList<long>? ids,
        object? reference,
        string referenceName,
        string? remark,
        CancellationToken cancellationToken
    )
    {
        // Index initializers set each entry through the indexer, so a referenceName of ID or IDs
        // would overwrite that entry with the reference, and one of Remark would be overwritten by
        // the remark; a misspelt key compiles without error.
        return Call<object>(method, new Dictionary<string, object?>
        {
            ["ID"] = id,
            ["IDs"] = ids,
            [referenceName] = reference,
            ["Remark"] = remark
        }, cancellationToken);
    }

    /// <summary>
    /// Same shape as SetAsync but with a bool? Value instead of State; for example,
    /// SetTrashAsync(4, true) gives ID = 4, IDs = null, Value = true, Remark = null.
    /// </summary>
    private Task<RpcResponse<object>> SetValueAsync(
        string method,
        long? id,
        IReadOnlyList<long>? ids,
        bool? value,
        string? remark,
        CancellationToken cancellationToken
    )
    {
        return Call<object>(method, new
        {
            ID = id,
            IDs = ids,
            Value = value,
            Remark = remark
        }, cancellationToken);
    }
}
