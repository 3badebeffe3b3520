// Stand-in for the groupware backend (not the real server): contacts (items of Kind 8) linked to items
// ("classified"), and the items linked to a contact.
using System.Text.Json.Nodes;

namespace Greyhound.Backend;

public static class ItemContacts
{
    private const string Table = "ItemContacts";

    /// <summary>The existing items linked to the contact.</summary>
    public static HashSet<long> Linked(Store store, long contactId) =>
        [.. store.Table(Table).Values.Where(link => (long?)link["ContactRef"] == contactId)
            .Select(link => (long)link["ItemRef"]!).Where(store.Table(Items.Table).ContainsKey)];

    /// <summary>Links contact ItemRef to item ID (once per pair; a repeat replaces the link's Kind and document flags).</summary>
    [Rpc("RpcItems_AddClassified")]
    private static JsonNode? AddClassified(RpcCall call)
    {
        var (item, itemId, contactId) = Pair(call);
        var link = Links(call.Store, itemId, contactId).FirstOrDefault() ?? new JsonObject { ["ID"] = call.Store.NewId() };
        link["ItemRef"] = itemId;
        link["ContactRef"] = contactId;
        link["Kind"] = call.Long("Kind");
        link["SetDocumentSenderFlag"] = call.Flag("SetDocumentSenderFlag");
        link["SetDocumentReceiverFlag"] = call.Flag("SetDocumentReceiverFlag");
        call.Store.Table(Table)[(long)link["ID"]!] = link;
        Remark(call, item);
        return null;
    }

    /// <summary>Removes the link of contact ItemRef to item ID; a 404 when there is none.</summary>
    [Rpc("RpcItems_DeleteClassified")]
    private static JsonNode? DeleteClassified(RpcCall call)
    {
        var (item, itemId, contactId) = Pair(call);
        var links = Links(call.Store, itemId, contactId).ToArray();
        if (links.Length == 0) throw new BackendError(404, "not_found", $"Item {itemId} is not linked to contact {contactId}.");
        foreach (var link in links) call.Store.Forget(Table, (long)link["ID"]!);
        Remark(call, item);
        return null;
    }

    private static IEnumerable<JsonObject> Links(Store store, long itemId, long contactId) =>
        store.Table(Table).Values.Where(link => (long?)link["ItemRef"] == itemId && (long?)link["ContactRef"] == contactId);

    /// <summary>The item (writable by the caller) and the contact, which must be an item of Kind 8.</summary>
    private static (JsonObject Item, long ItemId, long ContactId) Pair(RpcCall call)
    {
        var itemId = call.Id();
        var contactId = call.Id("ItemRef");
        var item = Items.Writable(call, itemId);
        if (Store.Reference(call.Store.Get(Items.Table, contactId, "Contact")["Kind"], "Kind") != 8)
            throw BackendError.BadRequest($"Item {contactId} is not a contact.");
        return (item, itemId, contactId);
    }

    /// <summary>The change touches the item; a given remark is added to it by the caller.</summary>
    private static void Remark(RpcCall call, JsonObject item)
    {
        Items.Touch(item);
        ItemSetters.AddRemark(call, item, call.Text("Remark"));
    }
}
