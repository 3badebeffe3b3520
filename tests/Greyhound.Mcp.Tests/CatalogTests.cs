/*
 * Tests the lookup and text-block tools against catalog entries created through the classification
 * and administration tools. The first test creates topics, a color, groups, a user field and a
 * filter in one composition and disposes it. It then reads everything back through a second
 * composition that shares the same fixture store. The text-block test seeds an item row directly,
 * creates a folder and a block with variables, then lists the block and reads it with and without
 * variable values. J turns JSON literals into the JsonElement arguments that several tools take.
 */
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Greyhound.Mcp.Tests.Support;
using Greyhound.Mcp.Tools.Administration;
using Greyhound.Mcp.Tools.Classification;
using Greyhound.Mcp.Tools.Lookups;
using Greyhound.Mcp.Tools.TextBlocks;

namespace Greyhound.Mcp.Tests;

/// <summary>Jobs 10 and 11: catalog lookups and text blocks, on entries made through the administration tools.</summary>
public sealed class CatalogTests(StandIn standIn) : IClassFixture<StandIn>
{
    /// <summary>
    /// Clone returns an element that does not depend on the parsed document, so the element stays
    /// usable on its own.
    /// </summary>
    private static JsonElement J(string json) => JsonDocument.Parse(json).RootElement.Clone();

    /// <summary>
    /// Converts a tool result to JSON and returns its status field, for example "created".
    /// </summary>
    private static string Status(object result) => Composition.Json(result).GetProperty("status").GetString()!;

    /// <summary>
    /// Finds the one entry in list[key] whose field equals value. Single throws on zero or several
    /// matches, so a duplicate name in the class-wide shared store would fail the test.
    /// </summary>
    private static JsonElement Entry(JsonElement list, string key, string field, string value) =>
        list.GetProperty(key).EnumerateArray().Single(entry => entry.GetProperty(field).GetString() == value);

    [Fact]
    public async Task Catalog_lists_show_what_the_administration_tools_made()
    {
        // The setup composition is disposed at the end of this block, before any lookup runs.
        await using (var setup = await Composition.StartAsync(standIn))
        {
            var classification = setup.Tool<ClassificationCapabilityTools>();
            var admin = setup.Tool<AdministrationCapabilityTools>();
            Assert.Equal("created", Status(await classification.CreateTopic("Retouren", description: "Rücksendungen")));
            // The parent is passed as a JSON string naming the topic created just before. The
            // topic list later reports the path "Retouren > Defekt".
            Assert.Equal("created", Status(await classification.CreateTopic("Defekt", J("\"Retouren\""))));
            Assert.Equal("created", Status(await classification.CreateColor("Dringend", J("\"#FF0000\""))));
            Assert.Equal("created", Status(await admin.CreateGroup("Versand", email: "versand@shop.example")));
            // Created without an email, so the group list is expected to report can_send_email as
            // false for it.
            Assert.Equal("created", Status(await admin.CreateGroup("Lager")));
            Assert.Equal("created", Status(await admin.CreateUserfield("Belegtyp", "list", values: ["Rechnung", "Gutschrift"])));
            Assert.Equal("created", Status(await admin.CreateFilter("Offene Retouren", states: ["open"])));
        }

        await using var composition = await Composition.StartAsync(standIn);
        var lookups = composition.Tool<LookupCapabilityTools>();
        var topics = Composition.Json(await lookups.ListTopics());
        Assert.Equal("Retouren > Defekt", Entry(topics, "topics", "name", "Defekt").GetProperty("path").GetString());
        Assert.Equal("Rücksendungen", Entry(topics, "topics", "name", "Retouren").GetProperty("description").GetString());
        var groups = Composition.Json(await lookups.ListGroups());
        Assert.Equal("versand@shop.example", Entry(groups, "groups", "name", "Versand").GetProperty("sender_email").GetString());
        Assert.False(Entry(groups, "groups", "name", "Lager").GetProperty("can_send_email").GetBoolean());
        var users = Composition.Json(await lookups.ListUsers());
        // This user is not created here; the lookup expects the user to be present in the
        // fixture's store already.
        Assert.Equal("Max Beispiel", Entry(users, "users", "username", "max.beispiel").GetProperty("name").GetString());
        // The current user is the one behind the default token: id 1, with administrator as the
        // first system right.
        var me = Composition.Json(await lookups.GetCurrentUser());
        Assert.Equal(1, me.GetProperty("id").GetInt64());
        Assert.Equal("Erika Muster", me.GetProperty("formatted_name").GetString());
        Assert.Equal("administrator", me.GetProperty("system_right")[0].GetString());
        // Expects exactly one color, the one made above. Any other color added to this class's
        // shared store would change the count.
        Assert.Equal(1, Composition.Json(await lookups.ListColors()).GetProperty("count").GetInt32());
        var field = Entry(Composition.Json(await lookups.ListUserFields()), "user_fields", "name", "Belegtyp");
        Assert.Equal(["Rechnung", "Gutschrift"], field.GetProperty("values").EnumerateArray().Select(value => value.GetString()));
        // Lowercase "retouren" is expected to find "Offene Retouren", so the lookup matches
        // regardless of case. "Spam" matches no filter.
        var filters = Composition.Json(await lookups.LookupFilter("retouren"));
        Assert.Equal("Offene Retouren", filters.GetProperty("filters").EnumerateArray().Single().GetProperty("path").GetString());
        Assert.Equal(0, Composition.Json(await lookups.LookupFilter("Spam")).GetProperty("count").GetInt32());
    }

    [Fact]
    public async Task A_text_block_is_listed_and_read_with_its_variables_filled()
    {
        // Item 900 is written straight into the Items table so the block's [$Item.Number] can
        // resolve to T-900.
        lock (standIn.Store.Sync)
            standIn.Store.Table("Items")[900] = new JsonObject { ["ID"] = 900L, ["Kind"] = 0, ["State"] = 1, ["Subject"] = "Retoure", ["Number"] = "T-900" };
        await using var composition = await Composition.StartAsync(standIn);
        var admin = composition.Tool<AdministrationCapabilityTools>();
        // A block made with only a name acts as the folder "Antworten", which the next block is
        // placed under by passing its name as parent.
        Assert.Equal("created", Status(await admin.CreateTextblock("Antworten")));
        var created = Composition.Json(await admin.CreateTextblock("Retoure eingegangen", J("\"Antworten\""), subject: "Ihre Retoure",
            content: "Hallo [$Name],\nIhre Retoure [$Item.Number] ist da.\n[$User.FormattedName]", keywords: "Rücksendung"));
        Assert.Equal("created", created.GetProperty("status").GetString());

        var tools = composition.Tool<TextBlockCapabilityTools>();
        // The lowercase search "rücksendung" is expected to find the keyword "Rücksendung". Single
        // requires exactly one hit.
        var listed = Composition.Json(await tools.ListTextBlocks("rücksendung")).GetProperty("textblocks").EnumerateArray().Single();
        Assert.Equal("Antworten > Retoure eingegangen", listed.GetProperty("path").GetString());

        var id = listed.GetProperty("id").GetInt64();
        // $Name comes from the caller, [$Item.Number] from item 900 and [$User.FormattedName] from
        // the current user. The expected text also has every \n turned into \r\n. Only $Name is
        // reported as a free variable, and none stay open because $Name was given.
        var block = Composition.Json(await tools.GetTextBlock(id, J("""{"$Name": "Frau Muster"}"""), 900));
        Assert.Equal("Hallo Frau Muster,\r\nIhre Retoure T-900 ist da.\r\nErika Muster", block.GetProperty("text").GetString());
        Assert.Contains("Frau Muster", block.GetProperty("html").GetString());
        Assert.Equal("Ihre Retoure", block.GetProperty("subject").GetString());
        Assert.Equal(["$Name"], block.GetProperty("free_variables").EnumerateArray().Select(name => name.GetString()));
        Assert.Empty(block.GetProperty("open_variables").EnumerateArray());
        // Without values or an item, $Name renders as empty text, giving "Hallo ,", and it is
        // listed as open.
        var unfilled = Composition.Json(await tools.GetTextBlock(id));
        Assert.StartsWith("Hallo ,", unfilled.GetProperty("text").GetString());
        Assert.Equal(["$Name"], unfilled.GetProperty("open_variables").EnumerateArray().Select(name => name.GetString()));
    }

    [Fact]
    public async Task An_unknown_or_missing_text_block_id_is_the_backends_error()
    {
        await using var composition = await Composition.StartAsync(standIn);
        var tools = composition.Tool<TextBlockCapabilityTools>();
        // An unknown id is expected to throw a 404 whose message contains the id. Calling with no
        // id at all throws a 400.
        var unknown = await Assert.ThrowsAsync<HttpRequestException>(() => tools.GetTextBlock(424242));
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        Assert.Contains("424242", unknown.Message);
        var missing = await Assert.ThrowsAsync<HttpRequestException>(() => tools.GetTextBlock());
        Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
    }
}
