// Stand-in for the groupware backend (not the real server): the item setters (state, references, flags,
// done, thread number), remarks and user fields, each on one item (ID) or on a list (IDs).
using System.Text.Json.Nodes;

namespace Greyhound.Backend;

public static class ItemSetters
{
    private const long RemarksFlag = 4096;

    /// <summary>
    /// The items a setter writes, all checked (404; 409 unless the mark is the caller's own, like read;
    /// the kind for message-only setters) before any is changed: IDs when given, else ID.
    /// </summary>
    private static JsonObject[] Targets(RpcCall call, string? messageOnly = null, bool own = false)
    {
        var items = (call.Arg("IDs") is null ? new[] { call.Id() } : call.Ids())
            .Select(id => own ? call.Store.Get(Items.Table, id, "Item") : Items.Writable(call, id)).ToArray();
        foreach (var item in items.Where(item => messageOnly is not null && Store.Reference(item["Kind"], "Kind") > 4))
            throw BackendError.BadRequest($"Item {item["ID"]} is no message item: {messageOnly} exists only for messages.");
        return items;
    }

    /// <summary>Applies the change to every target, notes the call's Remark on each and marks them modified.</summary>
    private static JsonNode? Apply(RpcCall call, JsonObject[] items, Action<JsonObject> change)
    {
        foreach (var item in items)
        {
            change(item);
            AddRemark(call, item, call.Text("Remark"));
            Items.Touch(item);
        }
        return null;
    }

    /// <summary>Adds a non-blank remark with its author and date, and sets the remarks flag.</summary>
    public static void AddRemark(RpcCall call, JsonObject item, string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        if (item["Remarks"] is not JsonArray remarks) item["Remarks"] = remarks = [];
        remarks.Add(new JsonObject
        {
            ["Text"] = text, ["RuleName"] = null, ["UserName"] = call.User["Username"]?.DeepClone(), ["Date"] = Store.Now(),
        });
        item["Flags"] = Items.Flags(item) | RemarksFlag;
    }

    [Rpc("RpcItems_SetState"), Rpc("RpcItems_SetStateList")]
    private static JsonNode? SetState(RpcCall call)
    {
        var state = call.Long("State") is >= 0 and <= 7 and long value
            ? value
            : throw BackendError.BadRequest($"Unknown state {call.Arg("State")?.ToJsonString() ?? "null"}.");
        return Apply(call, Targets(call, "a state"), item => item["State"] = state);
    }

    [Rpc("RpcItems_SetUser"), Rpc("RpcItems_SetUserList")]
    private static JsonNode? SetUser(RpcCall call) => SetReference(call, "UserRef", "Users", "User");

    [Rpc("RpcItems_SetGroup"), Rpc("RpcItems_SetGroupList")]
    private static JsonNode? SetGroup(RpcCall call) => SetReference(call, "GroupRef", "Groups", "Group");

    [Rpc("RpcItems_SetTopic"), Rpc("RpcItems_SetTopicList")]
    private static JsonNode? SetTopic(RpcCall call) => SetReference(call, "TopicRef", "Topics", "Topic");

    [Rpc("RpcItems_SetColor"), Rpc("RpcItems_SetColorList")]
    private static JsonNode? SetColor(RpcCall call) => SetReference(call, "ColorRef", "Colors", "Color");

    /// <summary>A reference to an existing entry, or 0 to clear it.</summary>
    private static JsonNode? SetReference(RpcCall call, string name, string table, string what)
    {
        var reference = call.Long(name) ?? 0;
        if (reference != 0) call.Store.Get(table, reference, what);
        return Apply(call, Targets(call), item => item[name] = reference);
    }

    [Rpc("RpcItems_SetRead"), Rpc("RpcItems_SetReadList")]
    private static JsonNode? SetRead(RpcCall call) => SetFlag(call, 1, own: true);

    [Rpc("RpcItems_SetTrash"), Rpc("RpcItems_SetTrashList")]
    private static JsonNode? SetTrash(RpcCall call) => SetFlag(call, Items.TrashFlag);

    [Rpc("RpcItems_SetEscalated"), Rpc("RpcItems_SetEscalatedList")]
    private static JsonNode? SetEscalated(RpcCall call) => SetFlag(call, 4);

    [Rpc("RpcItems_SetSpam"), Rpc("RpcItems_SetSpamList")]
    private static JsonNode? SetSpam(RpcCall call) => SetFlag(call, 8, "spam");

    [Rpc("RpcItems_SetWaiting"), Rpc("RpcItems_SetWaitingList")]
    private static JsonNode? SetWaiting(RpcCall call) => SetFlag(call, 32, "waiting");

    private static JsonNode? SetFlag(RpcCall call, long bit, string? messageOnly = null, bool own = false) =>
        Apply(call, Targets(call, messageOnly, own), item => item["Flags"] = call.Flag("Value") ? Items.Flags(item) | bit : Items.Flags(item) & ~bit);

    /// <summary>Done is its own field beside State and Flags: the flags mask has no done bit, and the state stays.</summary>
    [Rpc("RpcItems_SetDone"), Rpc("RpcItems_SetDoneList")]
    private static JsonNode? SetDone(RpcCall call) => Apply(call, Targets(call), item => item["Done"] = call.Flag("Value"));

    /// <summary>Gives the items the thread number; with AllItemsInTask, every item of their former threads too.</summary>
    [Rpc("RpcItems_SetNumber"), Rpc("RpcItems_SetNumberList")]
    private static JsonNode? SetNumber(RpcCall call)
    {
        var number = Required(call, "Value").Trim();
        var items = Targets(call);
        if (call.Flag("AllItemsInTask"))
        {
            var threads = items.Select(item => item["Number"]?.ToString()).Where(old => !string.IsNullOrEmpty(old))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            items = [.. items.Concat(call.Store.Table(Items.Table).Values.Where(item => threads.Contains(item["Number"]?.ToString() ?? "")))
                .Distinct().Select(item => Items.Writable(call, (long)item["ID"]!))];
        }
        return Apply(call, items, item => item["Number"] = number);
    }

    [Rpc("RpcItems_AddRemark")]
    private static JsonNode? AddRemark(RpcCall call)
    {
        var item = Targets(call)[0];
        AddRemark(call, item, Required(call, "Remark"));
        Items.Touch(item);
        return null;
    }

    [Rpc("RpcItems_SetUserField"), Rpc("RpcItems_SetUserFieldList")]
    private static JsonNode? SetUserField(RpcCall call) =>
        SetUserFields(call, [(FieldRef(call, call.Arg("FieldRef")), call.Text("Value"))]);

    [Rpc("RpcItems_SetUserFields")]
    private static JsonNode? SetUserFields(RpcCall call) =>
        SetUserFields(call, [.. (call.Arg("UserFields") as JsonArray ?? throw BackendError.BadRequest("UserFields is required."))
            .Select(field => (FieldRef(call, field?["FieldRef"]), field?["Value"]?.ToString()))]);

    /// <summary>Replaces the value of each field in the item's UserFields, or adds the field.</summary>
    private static JsonNode? SetUserFields(RpcCall call, (long Ref, string? Value)[] fields) =>
        Apply(call, Targets(call, "user fields"), item =>
        {
            if (item["UserFields"] is not JsonArray stored) item["UserFields"] = stored = [];
            foreach (var (reference, value) in fields)
            {
                if (stored.OfType<JsonObject>().FirstOrDefault(field => Store.Reference(field["FieldRef"], "FieldRef") == reference) is { } existing)
                    existing["Value"] = value;
                else
                    stored.Add(new JsonObject { ["FieldRef"] = reference, ["Value"] = value });
            }
        });

    private static string Required(RpcCall call, string name) =>
        call.Text(name) is { } text && !string.IsNullOrWhiteSpace(text) ? text : throw BackendError.BadRequest($"{name} is required.");

    private static long FieldRef(RpcCall call, JsonNode? value)
    {
        var reference = Store.Reference(value, "FieldRef") ?? throw BackendError.BadRequest("FieldRef is required.");
        call.Store.Get("UserFields", reference, "User field");
        return reference;
    }
}
