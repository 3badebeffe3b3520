/*
 * Drives the administration and classification tools end to end against the StandIn backend. Each
 * test starts its own Composition, calls tool methods directly and parses each answer with
 * Composition.Json. Tests then assert on status or error fields and on echoed values. Every
 * master-data kind is checked for case-insensitive duplicates, and parents cannot be deleted until
 * their children are gone. The final theory checks ToolArgumentGuard against the parameter lists
 * in ToolSchemaCatalog.
 */
using System.Text.Json;
using Greyhound.Mcp.Server;
using Greyhound.Mcp.Tests.Support;
using Greyhound.Mcp.Tools.Administration;
using Greyhound.Mcp.Tools.Classification;

namespace Greyhound.Mcp.Tests;

/// <summary>Job 12, administration: each kind of master data made, changed, read back and deleted through the tools.</summary>
public sealed class AdministrationTests(StandIn standIn) : IClassFixture<StandIn>
{
    /// <summary>
    /// Reference-style arguments (names, paths, colors, position objects) are passed as
    /// JsonElement. A plain string such as "Vertrieb" therefore becomes a JSON string element.
    /// </summary>
    private static JsonElement Arg(object value) => JsonSerializer.SerializeToElement(value);

    /// <summary>
    /// JsonElement.ToString gives a string's value without quotes, but an array's raw JSON. That is
    /// why category_refs is compared with the text "[10]".
    /// </summary>
    private static string Text(JsonElement result, string key) => result.GetProperty(key).ToString();

    /// <summary>
    /// The whole raw answer is the assertion message, so a failed check shows exactly what the tool
    /// returned.
    /// </summary>
    private static void Status(JsonElement result, string status) =>
        Assert.True(result.TryGetProperty("status", out var value) && value.GetString() == status, result.GetRawText());

    private static void Error(JsonElement result, string error) =>
        Assert.True(result.TryGetProperty("error", out var value) && value.GetString() == error, result.GetRawText());

    [Fact]
    public async Task Group_is_created_under_a_parent_updated_and_deleted()
    {
        // xUnit shares one StandIn instance across this class's tests, while each test disposes
        // its own composition through await using.
        await using var c = await Composition.StartAsync(standIn);
        var tools = c.Tool<AdministrationCapabilityTools>();
        Status(Composition.Json(await tools.CreateGroup("Vertrieb")), "created");
        var child = Composition.Json(await tools.CreateGroup("Retouren", "retouren@shop.example", Arg("Vertrieb"), phone: "+49 (30) 123-45"));
        Status(child, "created");
        Assert.Equal("Vertrieb > Retouren", Text(child, "path"));
        // The phone number comes back with spaces, parentheses and hyphens removed: "+49 (30)
        // 123-45" becomes "+493012345".
        Assert.Equal("+493012345", Text(child, "phone"));
        Assert.Equal("[10]", Text(child, "category_refs"));
        // "retouren" under the same parent counts as a duplicate of "Retouren", so sibling names
        // are compared without regard to case.
        Status(Composition.Json(await tools.CreateGroup("retouren", parent: Arg("Vertrieb"))), "duplicate");

        // The group is addressed by its full path. Only name and force_topic are passed, so the
        // email asserted below shows that unset fields survive an update.
        var updated = Composition.Json(await tools.UpdateGroup(Arg("Vertrieb > Retouren"), name: "Rücksendungen", force_topic: true));
        Status(updated, "updated");
        Assert.Equal("Vertrieb > Rücksendungen", Text(updated, "path"));
        Assert.True(updated.GetProperty("force_topic").GetBoolean());
        Assert.Equal("retouren@shop.example", Text(updated, "email"));

        // The parent cannot be deleted while it has a child. The child is then deleted by its bare
        // new name, after which the parent delete succeeds.
        Error(Composition.Json(await tools.DeleteGroup(Arg("Vertrieb"))), "has_children");
        Status(Composition.Json(await tools.DeleteGroup(Arg("Rücksendungen"))), "deleted");
        Status(Composition.Json(await tools.DeleteGroup(Arg("Vertrieb"))), "deleted");
    }

    [Fact]
    public async Task Topic_and_color_are_created_updated_and_deleted()
    {
        await using var c = await Composition.StartAsync(standIn);
        var tools = c.Tool<ClassificationCapabilityTools>();
        Status(Composition.Json(await tools.CreateTopic("Produkte")), "created");
        var topic = Composition.Json(await tools.CreateTopic("Drucker", Arg("Produkte"), description: "Geräte"));
        Status(topic, "created");
        Assert.Equal("Produkte > Drucker", Text(topic, "path"));
        Status(Composition.Json(await tools.CreateTopic("drucker", Arg("Produkte"))), "duplicate");
        // parent "none" moves the topic to the top level, so its path shrinks to "Scanner". The
        // following duplicate check at the root proves the move took effect before the topic is
        // moved back under Produkte.
        var moved = Composition.Json(await tools.UpdateTopic(Arg("Produkte > Drucker"), name: "Scanner", parent: Arg("none")));
        Status(moved, "updated");
        Assert.Equal("Scanner", Text(moved, "path"));
        Status(Composition.Json(await tools.CreateTopic("scanner")), "duplicate");
        Status(Composition.Json(await tools.UpdateTopic(Arg("Scanner"), parent: Arg("Produkte"))), "updated");
        // As with groups, a topic with subtopics refuses deletion, under its own error code
        // has_subtopics.
        Error(Composition.Json(await tools.DeleteTopic(Arg("Produkte"))), "has_subtopics");
        Status(Composition.Json(await tools.DeleteTopic(Arg("Produkte > Scanner"))), "deleted");
        Status(Composition.Json(await tools.DeleteTopic(Arg("Produkte"))), "deleted");

        var color = Composition.Json(await tools.CreateColor("Dringend", Arg("#FF8000")));
        Status(color, "created");
        // The code keeps red in the low byte: #FF8000 gives 0xFF + 0x80·256 + 0x00·65536 = 255 +
        // 32768 = 33023.
        Assert.Equal(33023, color.GetProperty("code").GetInt64());
        // The duplicate is found by name alone, whatever the color value; the color here is given
        // by name ("rot") rather than as hex.
        Status(Composition.Json(await tools.CreateColor("dringend", Arg("rot"))), "duplicate");
        var recolored = Composition.Json(await tools.UpdateColor(Arg("Dringend"), new_color: Arg("blau"), description: "eilt"));
        Status(recolored, "updated");
        // A color name given on update ("blau") comes back as its hex form.
        Assert.Equal("#0000FF", Text(recolored, "color"));
        Status(Composition.Json(await tools.DeleteColor(Arg("Dringend"))), "deleted");
    }

    [Fact]
    public async Task Filter_is_created_placed_among_its_siblings_read_updated_and_deleted()
    {
        await using var c = await Composition.StartAsync(standIn);
        var tools = c.Tool<AdministrationCapabilityTools>();
        Status(Composition.Json(await tools.CreateGroup("Einkauf")), "created");
        Status(Composition.Json(await tools.CreateUserfield("Projekt", "string")), "created");
        // One filter sets every condition kind at once: a group reference, states, kinds, a flags
        // object, search text, a relative date range of -7 to 0, a minimum size, and a condition
        // on the "Projekt" field created just above.
        var first = Composition.Json(await tools.CreateFilter("Offene Rechnungen", groups: [Arg("Einkauf")], states: ["open", "new"],
            kinds: ["email"], flags: Arg(new { escalated = true, spam = false }), search: Arg(new { text = "Rechnung" }),
            date: Arg(new { from = -7, to = 0 }), size_kb: Arg(new { min = 10 }),
            userfield_conditions: [Arg(new { field = "Projekt", compare = "contains", value = "Alpha" })]));
        Status(first, "created");
        Assert.Equal("Einkauf", first.GetProperty("groups")[0].GetProperty("name").GetString());
        // Flags are echoed as the same JSON object, false entries included.
        Assert.Equal("{\"escalated\":true,\"spam\":false}", first.GetProperty("flags").GetRawText());
        Assert.Equal(-7, first.GetProperty("date").GetProperty("from").GetDouble());
        // The user-field condition is answered with the resolved field object, not the name string
        // that was sent.
        Assert.Equal("Projekt", first.GetProperty("userfield_conditions")[0].GetProperty("field").GetProperty("name").GetString());
        Status(Composition.Json(await tools.CreateFilter("offene rechnungen")), "duplicate");

        var second = Composition.Json(await tools.CreateFilter("Eskalationen"));
        Status(second, "created");
        // The second root filter reports Position 1.
        Assert.Equal(1, second.GetProperty("position").GetProperty("Position").GetInt32());
        // Only states and position are passed; states are replaced, not merged, so ["open","new"]
        // becomes ["open"].
        var moved = Composition.Json(await tools.UpdateFilter(Arg("Offene Rechnungen"), states: ["open"], position: Arg(new { before = "Eskalationen" })));
        Status(moved, "updated");
        Assert.Equal("[\"open\"]", moved.GetProperty("states").GetRawText());
        // After the move with before "Eskalationen", the answer's position.After names
        // Eskalationen, and reading Eskalationen shows its Position raised from 1 to 2.
        Assert.Equal("Eskalationen", moved.GetProperty("position").GetProperty("After").GetProperty("Name").GetString());
        var read = Composition.Json(await tools.GetFilter(Arg("Eskalationen")));
        Assert.Equal(2, read.GetProperty("position").GetProperty("Position").GetInt32());

        Status(Composition.Json(await tools.CreateFilter("Heute", parent: Arg("Eskalationen"))), "created");
        // A filter with a child filter cannot be deleted; the child is addressed by its path
        // "Eskalationen > Heute".
        Error(Composition.Json(await tools.DeleteFilter(Arg("Eskalationen"))), "has_children");
        Status(Composition.Json(await tools.DeleteFilter(Arg("Eskalationen > Heute"))), "deleted");
        Status(Composition.Json(await tools.DeleteFilter(Arg("Eskalationen"))), "deleted");
    }

    [Fact]
    public async Task User_field_is_created_updated_and_deleted()
    {
        await using var c = await Composition.StartAsync(standIn);
        var tools = c.Tool<AdministrationCapabilityTools>();
        // A list-type field carries its allowed values and the item kinds it applies to.
        var field = Composition.Json(await tools.CreateUserfield("Tarif", "list", values: ["Basis", "Premium"], kinds: ["email", "contact"]));
        Status(field, "created");
        Assert.Equal("[\"Basis\",\"Premium\"]", field.GetProperty("values").GetRawText());
        // The duplicate check ignores the type: "tarif" as string clashes with the list field
        // "Tarif".
        Status(Composition.Json(await tools.CreateUserfield("tarif", "string")), "duplicate");
        var updated = Composition.Json(await tools.UpdateUserfield(Arg("Tarif"), description: "Vertragsart", values: ["Basis", "Premium", "Gold"], read_only: true));
        Status(updated, "updated");
        Assert.Equal("Vertragsart", Text(updated, "description"));
        // Passing values on update replaces the list, so two values become three.
        Assert.Equal(3, updated.GetProperty("values").GetArrayLength());
        Status(Composition.Json(await tools.DeleteUserfield(Arg("Tarif"))), "deleted");
    }

    [Fact]
    public async Task Text_block_is_created_in_a_folder_updated_and_deleted()
    {
        await using var c = await Composition.StartAsync(standIn);
        var tools = c.Tool<AdministrationCapabilityTools>();
        Status(Composition.Json(await tools.CreateTextblock("Antworten")), "created");
        // Text blocks nest like groups: the folder "Antworten" is created first, then the block
        // inside it, addressed later by path.
        var block = Composition.Json(await tools.CreateTextblock("Danke", Arg("Antworten"), subject: "Ihre Nachricht",
            content: "Vielen Dank\nfür Ihre Nachricht.", keywords: "dank", shortcut: "vd"));
        Status(block, "created");
        Assert.Equal("Antworten > Danke", Text(block, "path"));
        Status(Composition.Json(await tools.CreateTextblock("danke", Arg("Antworten"))), "duplicate");
        var updated = Composition.Json(await tools.UpdateTextblock(Arg("Antworten > Danke"), content: "<p>Herzlichen Dank!</p>", subject: "Dank"));
        Status(updated, "updated");
        Assert.Equal("Dank", Text(updated, "subject"));
        // A folder holding a block refuses deletion until the block is gone.
        Error(Composition.Json(await tools.DeleteTextblock(Arg("Antworten"))), "has_children");
        Status(Composition.Json(await tools.DeleteTextblock(Arg("Antworten > Danke"))), "deleted");
        Status(Composition.Json(await tools.DeleteTextblock(Arg("Antworten"))), "deleted");
    }

    [Fact]
    public async Task Signature_is_created_for_a_group_listed_updated_and_deleted()
    {
        await using var c = await Composition.StartAsync(standIn);
        var tools = c.Tool<AdministrationCapabilityTools>();
        Status(Composition.Json(await tools.CreateGroup("Service")), "created");
        var forService = Arg(new { group = "Service", default_for = new[] { "email" } });
        // A default_for kind (email) that is not among the signature's kinds (fax) produces a
        // message mentioning default_for. The test then creates the same name successfully, so
        // nothing was stored by this call.
        Assert.Contains("default_for", Text(Composition.Json(await tools.CreateSignature("Gruß", "Viele Grüße", ["fax"], [forService])), "message"));
        var signature = Composition.Json(await tools.CreateSignature("Gruß", "Viele Grüße\n[$User.FormattedName]", ["email"], [forService]));
        Status(signature, "created");
        Assert.Equal("Service", signature.GetProperty("groups")[0].GetProperty("group_name").GetString());
        Status(Composition.Json(await tools.CreateSignature("gruß", "x")), "duplicate");

        var listed = Composition.Json(await tools.ListSignatures("gru", include_content: true));
        // The search "gru" finds "Gruß". The stored content turns the newline into <br> and keeps
        // the [$User.FormattedName] placeholder verbatim.
        Assert.Equal("Viele Grüße<br>[$User.FormattedName]", listed.GetProperty("signatures")[0].GetProperty("content").GetString());
        Status(Composition.Json(await tools.UpdateSignature(Arg("Gruß"), content: "<p>Beste Grüße</p>", kinds: ["email", "letter"])), "updated");
        Status(Composition.Json(await tools.DeleteSignature(Arg("Gruß"))), "deleted");
    }

    [Fact]
    public async Task Template_is_created_from_the_default_listed_updated_and_deleted()
    {
        await using var c = await Composition.StartAsync(standIn);
        var tools = c.Tool<AdministrationCapabilityTools>();
        Status(Composition.Json(await tools.CreateGroup("Buchhaltung")), "created");
        var forGroup = Arg(new { group = "Buchhaltung", default_for = new[] { "letter" } });
        // Only the message is checked here; the same name is then created successfully, so this
        // call stored nothing.
        Assert.Contains("#document", Text(Composition.Json(await tools.CreateTemplate("Mahnung", first_page: "<p>Seite</p>")), "message"));
        var template = Composition.Json(await tools.CreateTemplate("Mahnung", ["letter"], [forGroup], font_size: 3, content: "Sehr geehrte Damen und Herren,"));
        Status(template, "created");
        // font_name was never passed, so "Tahoma" comes from the default the template is built
        // from.
        Assert.Equal("Tahoma", Text(template, "font_name"));
        Status(Composition.Json(await tools.CreateTemplate("mahnung")), "duplicate");

        var listed = Composition.Json(await tools.ListTemplates(Arg("Buchhaltung"), "letter", include_content: true));
        Assert.Equal(1, listed.GetProperty("count").GetInt32());
        // first_page was not passed on creation, yet the listed template has one containing
        // "#document".
        Assert.Contains("#document", Text(listed.GetProperty("templates")[0], "first_page"));
        var updated = Composition.Json(await tools.UpdateTemplate(Arg("Mahnung"), name: "Zahlungserinnerung", font_name: "Arial"));
        Status(updated, "updated");
        // The update changes only name and font_name, so the font_size of 3 set at creation is
        // kept.
        Assert.Equal(3, updated.GetProperty("font_size").GetInt64());
        Status(Composition.Json(await tools.DeleteTemplate(Arg("Zahlungserinnerung"))), "deleted");
    }

    [Fact]
    public async Task Categories_are_listed_with_their_users()
    {
        await using var c = await Composition.StartAsync(standIn);
        var listed = Composition.Json(await c.Tool<AdministrationCapabilityTools>().ListCategories("alle"));
        var category = Assert.Single(listed.GetProperty("categories").EnumerateArray());
        Assert.Equal("Alle Mitarbeiter", Text(category, "name"));
        Assert.Equal("Erika Muster", category.GetProperty("users")[0].GetProperty("name").GetString());
    }

    [Theory]
    [InlineData("create_group"), InlineData("list_categories"), InlineData("update_filter"), InlineData("create_userfield")]
    [InlineData("delete_textblock"), InlineData("update_signature"), InlineData("list_templates")]
    [InlineData("create_topic"), InlineData("update_color")]
    public void Argument_guard_rejects_an_unknown_parameter(string tool)
    {
        // The allowed names are read from the tool's schema properties, so the guard must accept
        // exactly the parameters the schema declares.
        var allowed = ToolSchemaCatalog.Schemas[tool].GetProperty("properties").EnumerateObject().Select(property => property.Name).ToArray();
        Assert.Null(ToolArgumentGuard.Check(tool, allowed));
        // Adding one unknown name next to all valid ones must yield unknown_parameters listing
        // only that name.
        var error = ToolArgumentGuard.Check(tool, [.. allowed, "colour"]);
        Assert.NotNull(error);
        Assert.Equal("unknown_parameters", error["error"]);
        Assert.Equal(new[] { "colour" }, error["unknown_parameters"]);
    }
}
