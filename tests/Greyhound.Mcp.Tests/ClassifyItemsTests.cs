/*
 * Tests the classification, locking and metadata tools on items seeded directly in the fixture
 * store. Each test seeds rows through Seed and Item, then starts one composition, or two when a
 * second GREYHOUND_TOKEN is needed to act as another user. It calls setters with one item_id or a
 * list of item_ids and reads the outcome back through GetItem. Ok and Error pin down the result
 * shape: successes carry ok true, and failures come back as a JSON object with error
 * "request_failed" and a message rather than being thrown.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Greyhound.Backend;
using Greyhound.Mcp.Tests.Support;
using Greyhound.Mcp.Tools.Classification;
using Greyhound.Mcp.Tools.Items;
using Greyhound.Mcp.Tools.Locking;
using Greyhound.Mcp.Tools.Metadata;

namespace Greyhound.Mcp.Tests;

/// <summary>Classifying items, their locks, remarks and user fields (jobs 5, 7 and 8), behind the licence gate.</summary>
public sealed class ClassifyItemsTests(StandIn standIn) : IClassFixture<StandIn>
{
    [Fact]
    public async Task State_user_group_topic_and_color_change_on_one_item_and_on_two()
    {
        // The group and topic ids are kept to compare with the ids the setters report after
        // resolving the arguments by name.
        var group = Seed("Groups", new() { ["Name"] = "Support" });
        var topic = Seed("Topics", new() { ["Name"] = "Rechnung" });
        Seed("Colors", new() { ["Name"] = "Rot", ["Code"] = 255 });
        long a = Item("T-A"), b = Item("T-B");
        await using var c = await Composition.StartAsync(standIn);
        var tools = c.Tool<ClassificationCapabilityTools>();

        Ok(await tools.SetItemState("done", item_id: a));
        Assert.Equal("done", (await Get(c, a)).GetProperty("state").GetString());
        // item_ids applies the state to both items, so a's earlier "done" is overwritten with
        // "answer".
        Ok(await tools.SetItemState("answer", item_ids: [a, b]));
        // The user is passed by display name, and the result reports the resolved username.
        var user = Ok(await tools.SetItemUser(Arg("Max Beispiel"), item_ids: [a, b]));
        Assert.Equal("max.beispiel", user.GetProperty("user_name").GetString());
        Assert.Equal(group, Ok(await tools.SetItemGroup(Arg("Support"), item_id: a)).GetProperty("group_id").GetInt64());
        Assert.Equal(topic, Ok(await tools.SetItemTopic(Arg("Rechnung"), item_ids: [a, b])).GetProperty("topic_id").GetInt64());
        Ok(await tools.SetItemColor(Arg("Rot"), item_id: b));
        // A topic argument of 0 clears the topic. The result's topic_id is JSON null, and GetItem
        // later reports a null topic.
        Assert.Equal(JsonValueKind.Null, Ok(await tools.SetItemTopic(Arg(0), item_id: b)).GetProperty("topic_id").ValueKind);

        var first = await Get(c, a);
        var second = await Get(c, b);
        Assert.Equal(["answer", "max.beispiel", "Support", "Rechnung"], Values(first, "state", "user", "group", "topic"));
        // b was never given a group and a never given a color, which is why each item's comparison
        // picks different keys.
        Assert.Equal(["answer", "max.beispiel", "Rot", null], Values(second, "state", "user", "color", "topic"));
    }

    [Fact]
    public async Task Flags_are_set_and_cleared_and_done_leaves_the_state()
    {
        long a = Item("T-F1"), b = Item("T-F2");
        await using var c = await Composition.StartAsync(standIn);
        var tools = c.Tool<ClassificationCapabilityTools>();

        // The expected flag lists follow GetItem's order, not the order of these calls.
        Ok(await tools.SetItemWaiting(item_ids: [a, b]));
        // The escalation remark is written to both items, which is why "remarks" appears among the
        // flags of each.
        Ok(await tools.SetItemEscalated(item_ids: [a, b], remark: "SLA verletzt"));
        Ok(await tools.SetItemSpam(item_id: a));
        Ok(await tools.SetItemRead(item_ids: [a, b]));
        // Trash is reported as the flag "deleted", and only on b.
        Ok(await tools.SetItemTrash(item_id: b));
        Ok(await tools.SetItemEscalated(false, item_id: a));
        // SetItemDone reports done true while the state read back stays "open", the state the item
        // was seeded with.
        Assert.True(Ok(await tools.SetItemDone(item_id: a)).GetProperty("done").GetBoolean());

        var first = await Get(c, a);
        Assert.Equal(["read", "spam", "waiting", "remarks"], Flags(first));
        Assert.Equal(["read", "deleted", "escalated", "waiting", "remarks"], Flags(await Get(c, b)));
        Assert.Equal("open", first.GetProperty("state").GetString());
        Assert.Equal("SLA verletzt", first.GetProperty("remarks")[0].GetProperty("text").GetString());
    }

    [Fact]
    public async Task Task_number_goes_to_the_given_items_or_to_their_whole_threads()
    {
        // a and b share the number T-OLD, which is what makes them one thread for
        // all_items_in_thread. other has a different number and must stay untouched.
        long a = Item("T-OLD"), b = Item("T-OLD"), other = Item("T-OTHER");
        await using var c = await Composition.StartAsync(standIn);
        var tools = c.Tool<ClassificationCapabilityTools>();

        // The surrounding spaces of " T-NEW " are expected to be trimmed, in the result and on b.
        var moved = Ok(await tools.SetItemTaskNumber(" T-NEW ", all_items_in_thread: true, item_id: a));
        Assert.Equal("T-NEW", moved.GetProperty("number").GetString());
        Assert.Equal("T-NEW", (await Get(c, b)).GetProperty("number").GetString());
        Assert.Equal("T-OTHER", (await Get(c, other)).GetProperty("number").GetString());
        // Without the thread option only the listed items change, so b keeps T-NEW.
        Ok(await tools.SetItemTaskNumber("T-ONE", item_ids: [a, other]));
        Assert.Equal(["T-ONE", "T-NEW", "T-ONE"], [Number(await Get(c, a)), Number(await Get(c, b)), Number(await Get(c, other))]);
    }

    [Fact]
    public async Task A_locked_item_refuses_another_users_writes_until_it_is_unlocked()
    {
        var a = Item("T-L");
        await using var erika = await Composition.StartAsync(standIn);
        // A second composition with a different token acts as another user against the same store.
        await using var max = await Composition.StartAsync(standIn, ("GREYHOUND_TOKEN", "max-token"));
        var locks = erika.Tool<LockCapabilityTools>();

        Assert.True(Ok(await locks.LockItem(a)).GetProperty("locked").GetBoolean());
        // The setter's own lock and unlock nest inside lock_item's, so the item stays locked.
        Ok(await erika.Tool<ClassificationCapabilityTools>().SetItemState("question", item_id: a));
        // The other user's state change, remark and lock attempt are each returned as errors
        // naming the locking user.
        Assert.Contains("locked by erika.muster", Error(await max.Tool<ClassificationCapabilityTools>().SetItemState("done", item_id: a)));
        Assert.Contains("locked by erika.muster", Error(await max.Tool<MetadataCapabilityTools>().AddRemark(a, "Gesehen")));
        Assert.Contains("locked by erika.muster", Error(await max.Tool<LockCapabilityTools>().LockItem(a)));
        // After the unlock, the same write from the other user succeeds.
        Assert.False(Ok(await locks.UnlockItem(a)).GetProperty("locked").GetBoolean());
        Ok(await max.Tool<ClassificationCapabilityTools>().SetItemState("done", item_id: a));
        Assert.Equal("done", (await Get(erika, a)).GetProperty("state").GetString());
    }

    [Fact]
    public async Task Remarks_and_user_fields_by_name_reach_the_item()
    {
        // The field id is kept to compare with the field_id the setter reports after resolving
        // "Kundennummer" by name.
        var number = Seed("UserFields", new() { ["Name"] = "Kundennummer", ["DataType"] = 0 });
        Seed("UserFields", new() { ["Name"] = "Vertrag", ["DataType"] = 0 });
        long a = Item("T-U1"), b = Item("T-U2");
        await using var c = await Composition.StartAsync(standIn);
        var tools = c.Tool<MetadataCapabilityTools>();

        Assert.True(Ok(await tools.AddRemark(a, "Bitte bis Freitag")).GetProperty("remark_added").GetBoolean());
        // Sets the field on both items. The later multi-field call on a overwrites it with K-43
        // and adds Vertrag, while b keeps K-42.
        Assert.Equal(number, Ok(await tools.SetItemUserField("Kundennummer", "K-42", item_ids: [a, b])).GetProperty("field_id").GetInt64());
        Ok(await tools.SetItemUserFields(a, new Dictionary<string, string> { ["Kundennummer"] = "K-43", ["Vertrag"] = "V-1" }));

        var first = await Get(c, a);
        var remark = first.GetProperty("remarks")[0];
        // The remark's author is the username of the default token's user.
        Assert.Equal(["Bitte bis Freitag", "erika.muster"], [remark.GetProperty("text").GetString(), remark.GetProperty("author").GetString()]);
        Assert.Equal(["Kundennummer=K-43", "Vertrag=V-1"], Fields(first));
        Assert.Equal(["Kundennummer=K-42"], Fields(await Get(c, b)));
    }

    [Fact]
    public async Task Harmless_mistakes_answer_errors_change_nothing_and_leave_no_lock()
    {
        // The kind 7 item is the one the setter rejects as "no message item".
        long a = Item("T-M"), note = Item("T-N", kind: 7);
        await using var c = await Composition.StartAsync(standIn);
        await using var max = await Composition.StartAsync(standIn, ("GREYHOUND_TOKEN", "max-token"));
        var tools = c.Tool<ClassificationCapabilityTools>();

        // Calling with no item at all yields the "positive item id" error. A state of "9" is
        // unknown, and an item list that mixes a message with the kind 7 item is refused.
        Assert.Contains("positive item id", Error(await tools.SetItemState("done")));
        Assert.Contains("Unknown state", Error(await tools.SetItemState("9", item_id: a)));
        Assert.Contains("no message item", Error(await tools.SetItemState("done", item_ids: [a, note])));
        Assert.Contains("does not exist", Error(await tools.SetItemUser(Arg(99), item_id: a)));
        // An unknown field name is answered with an error about a numeric reference.
        Assert.Contains("numeric reference", Error(await c.Tool<MetadataCapabilityTools>().SetItemUserField("Unbekannt", "x", item_id: a)));

        // a still reads "open", showing the refused calls changed nothing, including the mixed
        // list that contained a.
        Assert.Equal("open", (await Get(c, a)).GetProperty("state").GetString());
        // The other user can lock and unlock a, showing no failed call left a lock held by the
        // default user.
        Ok(await max.Tool<LockCapabilityTools>().LockItem(a));
        Ok(await max.Tool<LockCapabilityTools>().UnlockItem(a));
    }

    /// <summary>
    /// Allocates an id under the store lock, stamps ID, Created and Modified onto the passed row,
    /// stores it in the named table and returns the id. The caller's row object itself is changed.
    /// </summary>
    private long Seed(string table, JsonObject row)
    {
        lock (standIn.Store.Sync)
        {
            var id = standIn.Store.NewId();
            row["ID"] = id;
            row["Created"] = Store.Now();
            row["Modified"] = Store.Now();
            standIn.Store.Table(table)[id] = row;
            return id;
        }
    }

    /// <summary>
    /// Defaults to kind 0, the message kind the setters accept, in state 0, which GetItem reports
    /// as "open".
    /// </summary>
    private long Item(string number, int kind = 0) => Seed(Items.Table, new()
    {
        ["Kind"] = kind, ["State"] = 0, ["Priority"] = 2, ["Flags"] = 0, ["Number"] = number, ["Subject"] = "Anfrage", ["UserRef"] = 1,
    });

    /// <summary>
    /// Serializes a name or a numeric id into the JsonElement form the setters take.
    /// </summary>
    private static JsonElement Arg(object value) => JsonSerializer.SerializeToElement(value);

    private static async Task<JsonElement> Get(Composition c, long id) => Composition.Json(await c.Tool<ItemCapabilityTools>().GetItem(id));

    /// <summary>
    /// Fails with the result's raw JSON as the message when ok is missing or false, and otherwise
    /// returns the parsed result.
    /// </summary>
    private static JsonElement Ok(object result)
    {
        var json = Composition.Json(result);
        Assert.True(json.TryGetProperty("ok", out var ok) && ok.GetBoolean(), json.GetRawText());
        return json;
    }

    /// <summary>
    /// Asserts the failure shape and returns only the message text, which callers match with
    /// Contains.
    /// </summary>
    private static string Error(object result)
    {
        var json = Composition.Json(result);
        Assert.Equal("request_failed", json.GetProperty("error").GetString());
        return json.GetProperty("message").GetString()!;
    }

    /// <summary>
    /// Keeps the item's own flag order, so the comparisons check order as well as content.
    /// </summary>
    private static string?[] Flags(JsonElement item) => [.. item.GetProperty("flags").EnumerateArray().Select(flag => flag.GetString())];

    private static string? Number(JsonElement item) => item.GetProperty("number").GetString();

    private static string?[] Values(JsonElement item, params string[] keys) => [.. keys.Select(key => item.GetProperty(key).GetString())];

    /// <summary>
    /// Each entry becomes "name=value", for example "Kundennummer=K-43". The sort makes the
    /// comparison independent of the order the item lists its fields in.
    /// </summary>
    private static string[] Fields(JsonElement item) =>
        [.. item.GetProperty("user_fields").EnumerateArray().Select(field => $"{field.GetProperty("name")}={field.GetProperty("value")}").Order()];
}
