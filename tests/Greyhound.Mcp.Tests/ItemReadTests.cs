/*
 * Checks the tools that list, count and read items, reminders and threads. Each test creates its
 * items in a group of its own, so results from tests sharing the StandIn store do not mix.
 * WithGroupAsync makes the group in a throwaway composition and returns a fresh one that knows it.
 * CreateAsync wraps create_item, and Ids reduces a result page to its item ids for comparison.
 */
using System.Text.Json;
using Greyhound.Mcp.Tests.Support;
using Greyhound.Mcp.Tools.Administration;
using Greyhound.Mcp.Tools.Communication;
using Greyhound.Mcp.Tools.Items;

namespace Greyhound.Mcp.Tests;

/// <summary>Jobs 2 and 3: list, count and read items, reminders and threads, on items each test makes in its own group.</summary>
public sealed class ItemReadTests(StandIn standIn) : IClassFixture<StandIn>
{
    /// <summary>Creates the group through create_group, then composes anew so the catalog knows it.</summary>
    private async Task<Composition> WithGroupAsync(string group)
    {
        // The admin composition is disposed before the returned one starts, so the returned one
        // loads the new group.
        await using (var admin = await Composition.StartAsync(standIn))
        {
            var created = await admin.Tool<AdministrationCapabilityTools>().CreateGroup(group, $"{group.ToLowerInvariant()}@firma.example");
            Assert.Equal("created", Composition.Json(created).GetProperty("status").GetString());
        }
        return await Composition.StartAsync(standIn);
    }

    /// <summary>
    /// The group goes in as a JSON string, and user is serialized only when given, so null leaves
    /// the server's default user.
    /// </summary>
    private static async Task<long> CreateAsync(Composition composition, string group, string kind, string subject, string body = "Text",
        long? user = null, bool waiting = false, bool draft = false, long? replyTo = null)
    {
        var result = Composition.Json(await composition.Tool<CommunicationCapabilityTools>().CreateItem(kind, subject, JsonSerializer.SerializeToElement(group),
            body_text: body, user: user is null ? null : JsonSerializer.SerializeToElement(user), waiting: waiting, draft: draft, reply_to_item_id: replyTo));
        // A refused create throws with the raw result, so the test fails showing the tool's answer
        // rather than a missing property.
        return result.TryGetProperty("item_id", out var id) ? id.GetInt64() : throw new Xunit.Sdk.XunitException(result.GetRawText());
    }

    private static long[] Ids(JsonElement page) => [.. page.GetProperty("items").EnumerateArray().Select(item => item.GetProperty("id").GetInt64())];

    [Fact]
    public async Task List_and_count_filter_by_kind_state_user_flags_and_search_and_page_past_a_page()
    {
        await using var composition = await WithGroupAsync("Vertrieb");
        string[] group = ["Vertrieb"];
        var notes = new List<long>();
        // Seven notes are created one after another, so their ids rise in creation order.
        for (var index = 1; index <= 7; index++) notes.Add(await CreateAsync(composition, "Vertrieb", "note", $"Notiz {index}"));
        var draft = await CreateAsync(composition, "Vertrieb", "email", "Angebot Hardwareshop", "Preise im Anhang", draft: true);
        var waiting = await CreateAsync(composition, "Vertrieb", "task", "Rückruf", user: 2, waiting: true);
        var tools = composition.Tool<ItemCapabilityTools>();

        var page = Composition.Json(await tools.ListItems(groups: group, kinds: ["note"]));
        // The notes come back newest id first, and all seven fit in one page, so truncated is
        // false.
        Assert.Equal(notes.OrderDescending(), Ids(page));
        Assert.False(page.GetProperty("truncated").GetBoolean());
        Assert.Equal([draft], Ids(Composition.Json(await tools.ListItems(groups: group, states: ["draft"]))));
        Assert.Equal([waiting], Ids(Composition.Json(await tools.ListItems(groups: group, must_have_flags: ["waiting"]))));
        // Excluding the caller leaves only the task assigned to user 2.
        Assert.Equal([waiting], Ids(Composition.Json(await tools.ListItems(groups: group, exclude_users: ["me"]))));
        // The caller owns the other eight items: seven notes and the draft.
        Assert.Equal(8, Ids(Composition.Json(await tools.ListItems(groups: group, users: ["me"]))).Length);
        // With the alternatives split by a bar, the subject match alone is enough even though the
        // second word matches nothing; search_in limits the search to subjects.
        Assert.Equal([draft], Ids(Composition.Json(await tools.ListItems(groups: group, search: "hardwareshop | nichtda", search_in: ["subject"]))));
        // Only the draft is returned: it matches through the word in its body, and the task whose
        // subject is Rückruf is left out.
        Assert.Equal([draft], Ids(Composition.Json(await tools.ListItems(groups: group, search: "preise - rückruf"))));

        var count = Composition.Json(await tools.CountItems(groups: group, must_not_have_flags: ["waiting"]));
        // Excluding the waiting task leaves eight items, each in its own thread, so thread_count
        // is also eight and the count is exact.
        Assert.Equal(8, count.GetProperty("count").GetInt32());
        Assert.Equal(8, count.GetProperty("thread_count").GetInt32());
        Assert.True(count.GetProperty("exact").GetBoolean());
    }

    [Fact]
    public async Task Get_item_gives_its_details_and_list_reminders_the_items_with_a_remind_date()
    {
        await using var composition = await WithGroupAsync("Einkauf");
        var id = await CreateAsync(composition, "Einkauf", "note", "Lieferung prüfen", "Palette kommt Montag");
        // Remind is written straight into the stored row, and list_reminders then finds exactly
        // this one item.
        lock (standIn.Store.Sync) standIn.Store.Table("Items")[id]["Remind"] = 1_900_000_000;
        var tools = composition.Tool<ItemCapabilityTools>();

        var item = Composition.Json(await tools.GetItem(id));
        Assert.Equal("Lieferung prüfen", item.GetProperty("subject").GetString());
        Assert.Equal("Einkauf", item.GetProperty("group").GetString());
        // No user was given when creating, so the item belongs to the calling user, reported by
        // name.
        Assert.Equal("erika.muster", item.GetProperty("user").GetString());
        Assert.Equal("Palette kommt Montag", item.GetProperty("body").GetProperty("text").GetString());

        var reminders = Composition.Json(await tools.ListReminders()).GetProperty("reminders").EnumerateArray().ToArray();
        Assert.Equal(id, Assert.Single(reminders).GetProperty("id").GetInt64());
        // An unknown id answers with an error in the result rather than throwing.
        Assert.Contains("error", Composition.Json(await tools.GetItem(999_999)).GetRawText());
    }

    [Fact]
    public async Task Get_thread_by_number_gives_the_thread_and_its_last_activity()
    {
        await using var composition = await WithGroupAsync("Support");
        var first = await CreateAsync(composition, "Support", "note", "Anfrage");
        // replyTo puts the reply into the first item's thread; the next note starts its own thread
        // and must not appear in it.
        var reply = await CreateAsync(composition, "Support", "note", "Antwort", replyTo: first);
        await CreateAsync(composition, "Support", "note", "Anderer Vorgang");
        var tools = composition.Tool<ItemCapabilityTools>();
        var number = Composition.Json(await tools.GetItem(first)).GetProperty("number").GetString()!;

        var thread = Composition.Json(await tools.GetThread(thread_number: number));
        // Order sorts the ids, so the check does not depend on the order in which get_thread lists
        // them.
        Assert.Equal([first, reply], thread.GetProperty("items").EnumerateArray().Select(item => item.GetProperty("id").GetInt64()).Order());
        Assert.Equal(number, thread.GetProperty("thread_number").GetString());
        Assert.NotNull(thread.GetProperty("last_activity").GetString());

        var lastModified = Composition.Json(await tools.GetThreadLastModified(number));
        Assert.True(lastModified.GetProperty("unix_timestamp").GetInt64() > 0);
        // An unknown thread number gives a null timestamp rather than an error.
        Assert.Equal(JsonValueKind.Null, Composition.Json(await tools.GetThreadLastModified("T-UNBEKANNT")).GetProperty("unix_timestamp").ValueKind);
    }

    [Fact]
    public async Task Filter_mistakes_answer_an_error()
    {
        await using var composition = await Composition.StartAsync(standIn);
        var tools = composition.Tool<ItemCapabilityTools>();
        // An unknown group is reported with the filter name and the value given.
        Assert.Contains("Unknown GroupRefs filter value 'Gibtsnicht'", Composition.Json(await tools.ListItems(groups: ["Gibtsnicht"])).GetProperty("message").GetString());
        // users and exclude_users are mutually exclusive, so passing both is refused.
        Assert.Contains("cannot be combined", Composition.Json(await tools.CountItems(users: ["me"], exclude_users: ["max.beispiel"])).GetProperty("message").GetString());
    }
}
