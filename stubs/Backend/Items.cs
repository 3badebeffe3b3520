// Stand-in for the groupware backend (not the real server): items (mail, notes, contacts, ...) with
// New/Get/Put/Delete and their locks; the other item calls build on the helpers here.
using System.Text.Json.Nodes;

namespace Greyhound.Backend;

public static class Items
{
    public const string Table = "Items";
    public const string AttachmentTable = "Attachments";
    public const long TrashFlag = 2;
    public const long AttachmentFlag = 128;

    /// <summary>Keys the store computes for an item view; a write never sets them.</summary>
    private static readonly string[] Computed =
        ["ID", "Created", "Modified", "LockData", "GroupName", "GroupPath", "UserName", "TopicName", "TopicPath", "ColorName", "TemplateName", "Attachments", "LinkCount"];

    private static readonly (string Ref, string Table, string Name, string? Path)[] Labels =
    [
        ("GroupRef", "Groups", "GroupName", "GroupPath"),
        ("UserRef", "Users", "UserName", null),
        ("TopicRef", "Topics", "TopicName", "TopicPath"),
        ("ColorRef", "Colors", "ColorName", null),
        ("TemplateRef", "Templates", "TemplateName", null),
    ];

    /// <summary>The item as Get and the lists give it: the stored fields plus labels, attachments and lock state.</summary>
    public static JsonObject View(Store store, JsonObject item)
    {
        var view = (JsonObject)item.DeepClone();
        var id = (long)item["ID"]!;
        foreach (var (reference, table, name, path) in Labels)
        {
            var row = Store.Reference(item[reference], reference) is > 0 and var refId ? store.Table(table).GetValueOrDefault(refId) : null;
            view[name] = row?[table == "Users" ? "Username" : "Name"]?.DeepClone();
            if (path is not null) view[path] = row is null ? null : store.Path(table, row);
        }
        var attachments = AttachmentsOf(store, id).Select(AttachmentView).ToArray();
        view["Attachments"] = new JsonArray(attachments);
        if (attachments.Length > 0) view["Flags"] = Flags(item) | AttachmentFlag;
        view["LockData"] = store.LockData(Table, id);
        return view;
    }

    public static long Flags(JsonObject item) => Store.Reference(item["Flags"], "Flags") ?? 0;

    public static IEnumerable<JsonObject> AttachmentsOf(Store store, long itemId) =>
        store.Table(AttachmentTable).Values.Where(row => (long?)row["ItemRef"] == itemId);

    /// <summary>An attachment as lists give it: its metadata without the stored bytes.</summary>
    public static JsonObject AttachmentView(JsonObject attachment)
    {
        var view = (JsonObject)attachment.DeepClone();
        view.Remove("Data");
        return view;
    }

    /// <summary>The stored item, for a write by this caller: a 404 when it doesn't exist, a 409 while another user holds its lock.</summary>
    public static JsonObject Writable(RpcCall call, long id)
    {
        var item = call.Store.Get(Table, id, "Item");
        call.Store.RequireUnlockedFor(Table, id, call.UserId, "Item");
        return item;
    }

    public static void Touch(JsonObject item) => item["Modified"] = Store.Now();

    [Rpc("RpcItems_Get")]
    private static JsonNode Get(RpcCall call) => View(call.Store, call.Store.Get(Table, call.Id(), "Item"));

    /// <summary>
    /// Stores a new item: the user defaults to the caller, the thread number to a new one;
    /// AttachmentPaths are read from this machine's disk into attachments.
    /// </summary>
    [Rpc("RpcItems_New")]
    private static JsonNode New(RpcCall call)
    {
        var item = Written(call.Object("Item"));
        var id = call.Store.NewId();
        item["ID"] = id;
        item["UserRef"] ??= call.UserId;
        if (string.IsNullOrWhiteSpace(item["Number"]?.ToString())) item["Number"] = $"T-{id:D6}";
        item["State"] ??= 0L;
        item["Priority"] ??= 2L;
        item["Flags"] ??= 0L;
        item["Created"] = Store.Now();
        item["Modified"] = Store.Now();
        item["StartDate"] ??= Store.Now();
        var paths = item["AttachmentPaths"] as JsonArray;
        item.Remove("AttachmentPaths");
        foreach (var path in paths?.Select(path => path?.ToString() ?? "") ?? [])
            AddAttachment(call.Store, id, System.IO.Path.GetFileName(path), File.Exists(path) ? File.ReadAllBytes(path) : throw BackendError.BadRequest($"Attachment file {path} does not exist."));
        call.Store.Table(Table)[id] = item;
        if (call.Flag("CreateLocked")) call.Store.Lock(Table, id, call.UserId, "Item");
        return id;
    }

    /// <summary>
    /// Replaces the stored fields with the written ones; Created and the attachments stay. The renderer is not
    /// rebuilt: a body section with EditorData and no ViewData gets its EditorData as ViewData.
    /// </summary>
    [Rpc("RpcItems_Put")]
    private static JsonNode? Put(RpcCall call)
    {
        var written = call.Object("Item");
        var id = Store.Reference(written["ID"], "ID") ?? throw BackendError.BadRequest("ID is required.");
        var stored = Writable(call, id);
        var item = Written(written);
        item["ID"] = id;
        item["Created"] = stored["Created"]?.DeepClone();
        foreach (var section in (item["Properties"] as JsonObject ?? []).Select(kind => kind.Value).OfType<JsonObject>())
            if (section["EditorData"] is not null && section["ViewData"] is null) section["ViewData"] = section["EditorData"]!.DeepClone();
        Touch(item);
        call.Store.Table(Table)[id] = item;
        return null;
    }

    /// <summary>Removes the item and its attachments while the settings' AllowDelete is true; otherwise it moves the item to the trash (flag 2).</summary>
    [Rpc("RpcItems_Delete")]
    private static JsonNode? Delete(RpcCall call)
    {
        var id = call.Id();
        var item = Writable(call, id);
        if (call.Store.Settings["AllowDelete"]?.GetValue<bool>() != true)
        {
            item["Flags"] = Flags(item) | TrashFlag;
            Touch(item);
            return null;
        }
        call.Store.Forget(Table, id);
        foreach (var attachment in AttachmentsOf(call.Store, id).ToArray())
            call.Store.Forget(AttachmentTable, (long)attachment["ID"]!);
        return null;
    }

    [Rpc("RpcItems_Lock")]
    private static JsonNode? Lock(RpcCall call)
    {
        call.Store.Lock(Table, call.Id(), call.UserId, "Item");
        return null;
    }

    [Rpc("RpcItems_Unlock")]
    private static JsonNode? Unlock(RpcCall call)
    {
        call.Store.Unlock(Table, call.Id(), call.UserId, "Item");
        return null;
    }

    [Rpc("RpcItems_LockList")]
    private static JsonNode? LockList(RpcCall call)
    {
        var ids = call.Ids().ToArray();
        foreach (var id in ids) call.Store.Get(Table, id, "Item");
        foreach (var id in ids) call.Store.RequireUnlockedFor(Table, id, call.UserId, "Item");
        foreach (var id in ids) call.Store.Lock(Table, id, call.UserId, "Item");
        return null;
    }

    [Rpc("RpcItems_UnlockList")]
    private static JsonNode? UnlockList(RpcCall call)
    {
        foreach (var id in call.Ids()) call.Store.Unlock(Table, id, call.UserId, "Item");
        return null;
    }

    [Rpc("RpcItems_GetLockData")]
    private static JsonNode GetLockData(RpcCall call)
    {
        var id = call.Id();
        call.Store.Get(Table, id, "Item");
        return call.Store.LockData(Table, id);
    }

    public static void AddAttachment(Store store, long itemId, string name, byte[] data)
    {
        var id = store.NewId();
        store.Table(AttachmentTable)[id] = new JsonObject
        {
            ["ID"] = id,
            ["AttachmentID"] = id,
            ["ItemRef"] = itemId,
            ["Name"] = name,
            ["ContentType"] = ContentType(name),
            ["Size"] = data.Length,
            ["Revision"] = 0,
            ["Created"] = Store.Now(),
            ["Data"] = Convert.ToBase64String(data),
        };
    }

    private static string ContentType(string name) => System.IO.Path.GetExtension(name).ToLowerInvariant() switch
    {
        ".pdf" => "application/pdf",
        ".txt" => "text/plain",
        ".html" or ".htm" => "text/html",
        ".png" => "image/png",
        ".jpg" or ".jpeg" => "image/jpeg",
        ".gif" => "image/gif",
        ".eml" => "message/rfc822",
        ".dif" => "image/x-dif",
        _ => "application/octet-stream",
    };

    /// <summary>A written item less the computed keys; its kind must be one of 0..9 and its references (user fields' too) numeric.</summary>
    private static JsonObject Written(JsonObject item)
    {
        foreach (var key in Computed) item.Remove(key);
        if (Store.Reference(item["Kind"], "Kind") is not (>= 0 and <= 9))
            throw BackendError.BadRequest($"Unknown item kind {item["Kind"]?.ToJsonString() ?? "null"}.");
        foreach (var (reference, _, _, _) in Labels) Store.Reference(item[reference], reference);
        foreach (var field in (item["UserFields"] as JsonArray ?? []).OfType<JsonObject>()) Store.Reference(field["FieldRef"], "FieldRef");
        return item;
    }
}
