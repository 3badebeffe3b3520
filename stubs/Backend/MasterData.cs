// Stand-in for the groupware backend (not the real server): groups, topics, colors, filters, user fields,
// text blocks, signatures, templates and categories, kept as written with ID, Path, Created and Modified.
using System.Text.Json.Nodes;

namespace Greyhound.Backend;

/// <summary>
/// The same New/Get/Put/Delete/Lock/Unlock and list calls for every kind of master data: an entry
/// is stored as written (less the keys the store computes) and given back with ID, Path (the names
/// from the root, joined by " > "), Created, Modified and LockData. An entry with children can't be
/// deleted.
/// </summary>
public static class MasterData
{
    private sealed record Kind(string Prefix, string Table, string BodyArgument, string What, string[] Lists, bool Writable = true);

    private static readonly Kind[] Kinds =
    [
        new("RpcGroups", "Groups", "Group", "Group", ["GetList", "GetCompleteList"]),
        new("RpcTopics", "Topics", "topic", "Topic", ["GetList", "GetCompleteList"]),
        new("RpcColors", "Colors", "color", "Color", ["GetList", "GetCompleteList"]),
        new("RpcFilters", "Filters", "filter", "Filter", ["GetCompleteList"]),
        new("RpcUserFields", "UserFields", "userField", "User field", ["GetList"]),
        new("RpcTextBlocks", "TextBlocks", "textBlock", "Text block", ["GetCompleteList"]),
        new("RpcSignatures", "Signatures", "signature", "Signature", ["GetList"]),
        new("RpcTemplates", "Templates", "template", "Template", ["GetCompleteList"]),
        new("RpcCategories", "Categories", "category", "Category", ["GetList"], Writable: false),
    ];

    /// <summary>Keys the store computes; a write never sets them.</summary>
    private static readonly string[] Computed = ["ID", "Path", "LockData", "Created", "Modified"];

    public static IEnumerable<(string Method, Func<RpcCall, JsonNode?> Handler)> Methods()
    {
        foreach (var kind in Kinds)
        {
            foreach (var list in kind.Lists)
                yield return ($"{kind.Prefix}_{list}", call => List(call, kind.Table));
            if (!kind.Writable) continue;
            yield return ($"{kind.Prefix}_Get", call => View(call.Store, kind.Table, call.Store.Get(kind.Table, call.Id(), kind.What)));
            yield return ($"{kind.Prefix}_New", call => New(call, kind));
            yield return ($"{kind.Prefix}_Put", call => Put(call, kind));
            yield return ($"{kind.Prefix}_Delete", call => Delete(call, kind));
            yield return ($"{kind.Prefix}_Lock", call => { call.Store.Lock(kind.Table, call.Id(), call.UserId, kind.What); return null; });
            yield return ($"{kind.Prefix}_Unlock", call => { call.Store.Unlock(kind.Table, call.Id(), call.UserId, kind.What); return null; });
        }
    }

    public static JsonArray List(RpcCall call, string table) =>
        new([.. call.Store.Table(table).Values.Select(row => View(call.Store, table, row))]);

    public static JsonObject View(Store store, string table, JsonObject row)
    {
        var view = (JsonObject)row.DeepClone();
        view["Path"] = store.Path(table, row);
        view["LockData"] = store.LockData(table, (long)row["ID"]!);
        return view;
    }

    private static JsonNode New(RpcCall call, Kind kind)
    {
        var entry = Written(call, kind);
        var id = call.Store.NewId();
        entry["ID"] = id;
        entry["Created"] = Store.Now();
        entry["Modified"] = Store.Now();
        call.Store.Table(kind.Table)[id] = entry;
        if (kind.Table == "Filters") AdministrationMethods.PlaceFirst(call.Store, entry);
        return id;
    }

    private static JsonNode? Put(RpcCall call, Kind kind)
    {
        var id = Store.Reference(call.Arg(kind.BodyArgument)?["ID"], "ID") ?? throw BackendError.BadRequest("ID is required.");
        var stored = call.Store.Get(kind.Table, id, kind.What);
        call.Store.RequireUnlockedFor(kind.Table, id, call.UserId, kind.What);
        var entry = Written(call, kind);
        entry["ID"] = id;
        entry["Created"] = stored["Created"]?.DeepClone();
        entry["Modified"] = Store.Now();
        call.Store.Table(kind.Table)[id] = entry;
        return null;
    }

    private static JsonNode? Delete(RpcCall call, Kind kind)
    {
        var id = call.Id();
        call.Store.Get(kind.Table, id, kind.What);
        call.Store.RequireUnlockedFor(kind.Table, id, call.UserId, kind.What);
        if (call.Store.Table(kind.Table).Values.Any(row => Store.Reference(row["ParentRef"], "ParentRef") == id))
            throw BackendError.Conflict($"{kind.What} {id} has children and can't be deleted.");
        call.Store.Forget(kind.Table, id);
        return null;
    }

    /// <summary>The written object less the computed keys; a ParentRef must name an entry of the same kind.</summary>
    private static JsonObject Written(RpcCall call, Kind kind)
    {
        var entry = call.Object(kind.BodyArgument);
        foreach (var key in Computed) entry.Remove(key);
        if (Store.Reference(entry["ParentRef"], "ParentRef") is > 0 and var parent)
            call.Store.Get(kind.Table, parent, $"Parent {kind.What.ToLowerInvariant()}");
        return entry;
    }
}
