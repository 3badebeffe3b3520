// Stand-in for the groupware backend (not the real server): the order of filters among their siblings (a new
// one goes first) and the default template a new template starts from.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Greyhound.Backend;

public static class AdministrationMethods
{
    /// <summary>
    /// The filter takes the rank <c>order</c> among the filters of its parent: it moves to the place of the
    /// sibling that holds that rank (or before the first with a higher one, else to the end), the ones in
    /// between shift by one, and the siblings are numbered 1..n again.
    /// </summary>
    [Rpc("RpcFilters_SetOrder")]
    private static JsonNode? SetOrder(RpcCall call)
    {
        var id = call.Id();
        var order = call.Long("order") ?? throw BackendError.BadRequest("order is required.");
        var filter = call.Store.Get("Filters", id, "Filter");
        call.Store.RequireUnlockedFor("Filters", id, call.UserId, "Filter");
        var siblings = Siblings(call.Store, filter);
        var target = siblings.FindIndex(row => row != filter && Rank(row) == order);
        if (target < 0) target = siblings.FindIndex(row => row != filter && Rank(row) > order);
        siblings.Remove(filter);
        siblings.Insert(target < 0 ? siblings.Count : Math.Min(target, siblings.Count), filter);
        Renumber(siblings);
        return null;
    }

    /// <summary>A new filter goes first among the filters of its parent, and the siblings are numbered 1..n again.</summary>
    public static void PlaceFirst(Store store, JsonObject filter) =>
        Renumber([filter, .. Siblings(store, filter).Where(row => row != filter)]);

    private static List<JsonObject> Siblings(Store store, JsonObject filter)
    {
        var parent = Store.Reference(filter["ParentRef"], "ParentRef") ?? 0;
        return store.Table("Filters").Values
            .Where(row => (Store.Reference(row["ParentRef"], "ParentRef") ?? 0) == parent)
            .OrderBy(Rank).ThenBy(row => (long)row["ID"]!).ToList();
    }

    private static void Renumber(List<JsonObject> siblings)
    {
        for (var index = 0; index < siblings.Count; index++) siblings[index]["Order"] = (long)index + 1;
    }

    private static long Rank(JsonObject row) => Store.Reference(row["Order"], "Order") ?? 0;

    /// <summary>
    /// A template without ID for the page size and margins given (centimetres): Tahoma at size step 2, first
    /// and next page carrying the #document layout rule and the [$Content] placeholder, no kinds or groups.
    /// </summary>
    [Rpc("RpcTemplates_GetDefault")]
    private static JsonNode GetDefault(RpcCall call)
    {
        var options = call.Object("options");
        string Cm(string key) => (options[key]?.GetValue<double>() ?? 0).ToString(CultureInfo.InvariantCulture) + "cm";
        var page = $"<html><head><style>#document {{ width: {Cm("Width")}; height: {Cm("Height")}; padding: {Cm("MarginTop")} {Cm("MarginRight")} {Cm("MarginBottom")} {Cm("MarginLeft")}; }} #content {{ }}</style></head>"
            + "<body><div id=\"document\"><div id=\"content\">[$Content]</div></div></body></html>";
        return new JsonObject
        {
            ["Name"] = "Standardvorlage",
            ["Kinds"] = 0,
            ["Groups"] = new JsonArray(),
            ["FontName"] = "Tahoma",
            ["FontSize"] = 2,
            ["ParagraphSize"] = 0,
            ["FirstHtmlData"] = page,
            ["FirstTextData"] = "[$Content]",
            ["NextHtmlData"] = page,
            ["NextTextData"] = "[$Content]",
            ["ContentHtmlData"] = "[$Content]",
            ["ContentTextData"] = "[$Content]",
            ["FirstSynchronisation"] = 1,
            ["NextSynchronisation"] = 1,
            ["ContentSynchronisation"] = 1,
            ["WorkSpace"] = 0,
        };
    }
}
