// Stand-in for the groupware backend (not the real server): the item searches (filter, full-text search,
// sort and paging), threads, reminders, a thread's last activity and an item's attachment list.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Greyhound.Backend;

public static class ItemQueries
{
    private static readonly string[] DateFields = ["StartDate", "EndDate", "Created", "Modified"];

    /// <summary>
    /// The filter's keys narrow the items (a full-text search first, capped at MaxSearchResults);
    /// the rest is sorted by OrderBy with ID as tie-break and paged from Offset: Limit rows, or
    /// ElementsPerPage + 1 (the look-ahead row) without a Limit. Contact rows carry LinkCount.
    /// </summary>
    [Rpc("RpcItems_GetList")]
    private static JsonNode GetList(RpcCall call)
    {
        var store = call.Store;
        var filter = new RpcCall(store, call.User, call.Arg("Filter") as JsonObject ?? []);
        var items = store.Table(Items.Table).Values.Select(item => Items.View(store, item));
        if (filter.Text("SearchFor") is { Length: > 0 } query)
            items = items.Where(item => Found(query, filter.Long("SearchFields") ?? 127, item))
                .Take((int?)store.Settings["MaxSearchResults"] ?? 1024);
        var linked = filter.Long("ContactRef") is long contact ? ItemContacts.Linked(store, contact) : null;
        items = items.Where(item => Matches(filter, item) && (linked?.Contains(Number(item, "ID")) ?? true));
        var orderBy = call.Long("OrderBy") ?? 16;
        var byKey = Comparer<IComparable>.Create((left, right) => left.CompareTo(right));
        items = call.Long("OrderDirection") == 1
            ? items.OrderByDescending(item => SortKey(item, orderBy), byKey).ThenByDescending(item => Number(item, "ID"))
            : items.OrderBy(item => SortKey(item, orderBy), byKey).ThenBy(item => Number(item, "ID"));
        var rows = items.Skip((int)(call.Long("Offset") ?? 0))
            .Take((int)(call.Long("Limit") ?? (long)store.Settings["ElementsPerPage"]! + 1)).ToArray();
        foreach (var row in rows.Where(row => Number(row, "Kind") == 8))
            row["LinkCount"] = ItemContacts.Linked(store, Number(row, "ID")).Count;
        return new JsonArray(rows);
    }

    /// <summary>The items of the thread (the same Number) of item ID; the item itself only with IncludeReferredItem.</summary>
    [Rpc("RpcItems_GetThreadList")]
    private static JsonNode GetThreadList(RpcCall call)
    {
        var id = call.Id();
        var number = call.Store.Get(Items.Table, id, "Item")["Number"]?.ToString();
        return Rows(call.Store, item => Number(item, "ID") == id
            ? call.Flag("IncludeReferredItem")
            : !string.IsNullOrWhiteSpace(number) && string.Equals(item["Number"]?.ToString(), number, StringComparison.OrdinalIgnoreCase), "StartDate");
    }

    [Rpc("RpcItems_GetReminderList")]
    private static JsonNode GetReminderList(RpcCall call) => Rows(call.Store, item => Number(item, "Remind") > 0, "Remind");

    /// <summary>The latest Modified among the items of thread Number; null when no item has that number.</summary>
    [Rpc("RpcItems_GetLastModifiedForTaskNumber")]
    private static JsonNode? GetLastModifiedForTaskNumber(RpcCall call) =>
        call.Store.Table(Items.Table).Values
            .Where(item => string.Equals(item["Number"]?.ToString(), call.Text("Number"), StringComparison.OrdinalIgnoreCase))
            .Max(item => (long?)Number(item, "Modified"));

    [Rpc("RpcItems_GetAttachmentList")]
    private static JsonNode GetAttachmentList(RpcCall call)
    {
        var id = call.Id();
        call.Store.Get(Items.Table, id, "Item");
        return new JsonArray([.. Items.AttachmentsOf(call.Store, id).Select(Items.AttachmentView)]);
    }

    private static JsonArray Rows(Store store, Func<JsonObject, bool> where, string dateField) =>
        new([.. store.Table(Items.Table).Values.Where(where)
            .OrderBy(item => Number(item, dateField)).ThenBy(item => Number(item, "ID")).Select(item => Items.View(store, item))]);

    private static long Number(JsonObject item, string key) => Store.Reference(item[key], key) ?? 0;

    private static bool Matches(RpcCall filter, JsonObject item)
    {
        bool Mask(string key, string field) => filter.Long(key) is not (long mask and not 0) || (mask & (1L << (int)Number(item, field))) != 0;
        bool In(string key, string field) => filter.Arg(key) is not JsonArray refs || refs.Any(id => Store.Reference(id, key) == Number(item, field));
        bool Bound(string side) => filter.Long(side + "Date") is not long date || Number(item, DateFields[filter.Long(side + "Field") ?? 0]) is var value
            && (filter.Long(side + "Operator") ?? 0) switch { 0 => value <= date, 1 => value < date, 2 => value == date, 3 => value > date, _ => value >= date };
        var flags = Number(item, "Flags");
        var positive = filter.Long("PositiveFlags") ?? 0;
        return In("ItemRefs", "ID") && Mask("Kinds", "Kind") && Mask("States", "State") && Mask("Priorities", "Priority")
            && In("UserRefs", "UserRef") && In("GroupRefs", "GroupRef") && In("TopicRefs", "TopicRef") && In("ColorRefs", "ColorRef")
            && (flags & positive) == positive && (flags & (filter.Long("NegativeFlags") ?? 0)) == 0
            && Bound("Start") && Bound("End") && UserFieldsMatch(filter.Arg("UserFields") as JsonArray, item);
    }

    /// <summary>User-field predicates in their Order, each joined to the result so far by its Combine (0 and, 1 or).</summary>
    private static bool UserFieldsMatch(JsonArray? predicates, JsonObject item)
    {
        bool? result = null;
        foreach (var predicate in (predicates ?? []).OfType<JsonObject>().OrderBy(predicate => Number(predicate, "Order")))
        {
            var value = (item["UserFields"] as JsonArray ?? []).OfType<JsonObject>()
                .FirstOrDefault(field => field["FieldRef"]?.ToString() == predicate["FieldRef"]?.ToString())?["Value"]?.ToString() ?? "";
            var hit = Compare(value, predicate["Value"]?.ToString() ?? "", Number(predicate, "Compare"));
            result = result is null ? hit : Number(predicate, "Combine") == 1 ? result.Value || hit : result.Value && hit;
        }
        return result ?? true;
    }

    /// <summary>Text comparisons ignore case; the order ones compare numbers when both sides are numbers.</summary>
    private static bool Compare(string value, string target, long compare)
    {
        const StringComparison IgnoreCase = StringComparison.OrdinalIgnoreCase;
        var order = decimal.TryParse(value, CultureInfo.InvariantCulture, out var left) && decimal.TryParse(target, CultureInfo.InvariantCulture, out var right)
            ? left.CompareTo(right) : string.Compare(value, target, IgnoreCase);
        return compare switch
        {
            0 => order == 0, 1 => order != 0,
            2 => value.StartsWith(target, IgnoreCase), 3 => !value.StartsWith(target, IgnoreCase),
            4 => value.EndsWith(target, IgnoreCase), 5 => !value.EndsWith(target, IgnoreCase),
            6 => value.Contains(target, IgnoreCase), 7 => !value.Contains(target, IgnoreCase),
            8 => order > 0, 9 => order >= 0, 10 => order < 0, 11 => order <= 0,
            _ => throw BackendError.BadRequest($"Unknown compare operator {compare}."),
        };
    }

    private static IComparable SortKey(JsonObject item, long orderBy) => orderBy switch
    {
        0 or 1 or 2 or 3 => item[new[] { "GroupName", "UserName", "TopicName", "ColorName" }[orderBy]]?.ToString()?.ToLowerInvariant() ?? "",
        4 => Number(item, "Priority"),
        5 => Address(item["From"]).ToLowerInvariant(),
        6 => item["Subject"]?.ToString()?.ToLowerInvariant() ?? "",
        7 => item["Number"]?.ToString()?.ToLowerInvariant() ?? "",
        8 => Number(item, "Size"),
        >= 9 and <= 13 => Number(item, new[] { "StartDate", "EndDate", "Created", "Modified", "Remind" }[orderBy - 9]),
        14 => Address((item["Recipients"] as JsonArray)?.FirstOrDefault()).ToLowerInvariant(),
        15 or 16 => Number(item, "ID"),
        _ => throw BackendError.BadRequest($"Unknown OrderBy {orderBy}."),
    };

    private static string Address(JsonNode? address) => (address is JsonObject entry ? entry["Text"] : address)?.ToString() ?? "";

    /// <summary>
    /// Full-text search: " | " (or "oder"/"or") separates alternatives; in one, every term must
    /// occur and a term after " - " ("not"/"nicht") must not. A term's parts (split at . - @ _)
    /// of 3 to 30 characters are matched against the words of the searched fields, a trailing *
    /// as prefix. In the number field the whole query also matches the Number as it stands.
    /// </summary>
    private static bool Found(string query, long fields, JsonObject item)
    {
        if ((fields & 8) != 0 && string.Equals(item["Number"]?.ToString(), query.Trim(), StringComparison.OrdinalIgnoreCase)) return true;
        var words = SearchedTexts(item, fields).SelectMany(text => Regex.Split(text?.ToLowerInvariant() ?? "", @"[^\p{L}\p{N}]+")).ToHashSet();
        bool Occurs(string term) => term.EndsWith('*') ? words.Any(word => word.StartsWith(term[..^1])) : words.Contains(term);
        var alternatives = new List<(List<string[]> Must, List<string[]> MustNot)> { ([], []) };
        var negate = false;
        foreach (var word in query.ToLowerInvariant().Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))
        {
            if (word is "|" or "oder" or "or") alternatives.Add(([], []));
            else if (word is "-" or "not" or "nicht") negate = true;
            else if (word is not ("+" or "und" or "and"))
            {
                var parts = Regex.Split(word.TrimStart('+'), "[.@_-]").Where(part => part.TrimEnd('*').Length >= 3)
                    .Select(part => part.Length > 30 ? part[..30] : part).ToArray();
                if (parts.Length > 0) (negate ? alternatives[^1].MustNot : alternatives[^1].Must).Add(parts);
                negate = false;
            }
        }
        return alternatives.Any(alternative => alternative.Must.Count > 0
            && alternative.Must.All(term => term.All(Occurs)) && !alternative.MustNot.Any(term => term.All(Occurs)));
    }

    /// <summary>address 1 (contacts: names, company, ComLinks), subject 2, data 4, number 8, user fields 16, remarks 32, attachment names 64.</summary>
    private static IEnumerable<string?> SearchedTexts(JsonObject item, long fields)
    {
        var contact = item["Properties"]?["Contact"] as JsonObject;
        IEnumerable<string?>[] texts =
        [
            [Address(item["From"]), .. (item["Recipients"] as JsonArray ?? []).Select(Address), contact?["Firstname"]?.ToString(), contact?["Lastname"]?.ToString(),
                contact?["Company"]?.ToString(), .. (contact?["ComLinks"] as JsonArray ?? []).Select(link => link?["Text"]?.ToString())],
            [item["Subject"]?.ToString()],
            [.. new[] { item["ViewData"] }.Concat((item["Properties"] as JsonObject ?? []).Select(kind => kind.Value as JsonObject)
                    .SelectMany(body => new[] { body?["ViewData"], body?["EditorData"] }))
                .Select(text => Regex.Replace(text?.ToString() ?? "", "<[^>]+>", " "))],
            [item["Number"]?.ToString()],
            [.. (item["UserFields"] as JsonArray ?? []).Select(field => field?["Value"]?.ToString())],
            [.. (item["Remarks"] as JsonArray ?? []).Select(remark => remark?["Text"]?.ToString())],
            [.. (item["Attachments"] as JsonArray ?? []).Select(attachment => attachment?["Name"]?.ToString())],
        ];
        return texts.Where((_, index) => (fields & (1L << index)) != 0).SelectMany(text => text);
    }
}
