using System.Text.Json;
using System.Text.Json.Nodes;
using Greyhound.Mcp.Tests.Support;
using Greyhound.Mcp.Tools.Administration;
using Greyhound.Mcp.Tools.Classification;
using Greyhound.Mcp.Tools.Communication;
using Greyhound.Mcp.Tools.Items;

namespace Greyhound.Mcp.Tests;

/// <summary>Job 6, compose and send: create_item, update_draft, update_item, set_item_question_ex, delete_item_permanent.</summary>
public sealed class ComposeTests(StandIn standIn) : IClassFixture<StandIn>
{
    [Fact]
    public async Task Draft_email_takes_template_user_and_group_defaults_and_update_draft_changes_it()
    {
        // The ids are declared outside the admin block because they must outlive that composition
        // and be compared after a new one starts.
        long group, offer, standard;
        await using (var admin = await Composition.StartAsync(standIn))
        {
            group = await GroupAsync(admin, "Vertrieb");
            var tools = admin.Tool<AdministrationCapabilityTools>();
            Assert.True(Composition.Json(await tools.CreateSignature("Gruss Vertrieb", "<p>Viele Gruesse, Vertrieb</p>", ["email"],
                [Json("""{"group":"Vertrieb","default_for":["email"]}""")])).GetProperty("ok").GetBoolean());
            // create_template needs RpcTemplates_GetDefault, which the administration job adds to the
            // stand-in; until then the templates are stored as create_template writes them.
            offer = SeedTemplate("Angebot", group, defaultKinds: 0);
            // Only this template has DefaultKinds 1 for the group, so it is the one taken when
            // create_item names no template; the other must be named explicitly.
            standard = SeedTemplate("Standard", group, defaultKinds: 1);
        }
        // A new composition is started after the admin one is disposed, so the group, signature
        // and templates created above are part of what it loads.
        await using var c = await Composition.StartAsync(standIn);
        var compose = c.Tool<CommunicationCapabilityTools>();

        var named = Item(Id(await compose.CreateItem("email", "Angebot", Json("\"Vertrieb\""), body_text: "Hallo Kunde", draft: true,
            template: Json("\"Angebot\""), user: Json("\"max.beispiel\""))));
        // The template and user named as text are resolved to their ids, and draft: true leaves
        // State 6 in the stored row.
        Assert.Equal((offer, 2L, 6L), ((long)named["TemplateRef"]!, (long)named["UserRef"]!, (long)named["State"]!));
        // The signature made the group's e-mail default is appended after the body text, joined by
        // a br tag.
        Assert.Contains("Hallo Kunde<br><p>Viele Gruesse, Vertrieb</p>", named["Properties"]!["Email"]!["EditorData"]!.ToString());

        // The group is passed here as its numeric id rather than its name, and template and user
        // are left out so the defaults apply.
        var plainId = Id(await compose.CreateItem("email", "Ohne Vorlage", Json($"{group}"), draft: true));
        var plain = Item(plainId);
        // Without a named template the group's default template is chosen, and UserRef becomes 1
        // instead of the 2 resolved for the named user above.
        Assert.Equal((standard, 1L), ((long)plain["TemplateRef"]!, (long)plain["UserRef"]!));
        Assert.Contains("Viele Gruesse", plain["ViewData"]!.ToString());

        // update_draft replaces subject, plain body and recipients in one call; body_verified
        // reports that the new text was found in the stored view.
        var updated = Composition.Json(await compose.UpdateDraft(plainId, subject: "Neuer Betreff", body_text: "Neuer Text", recipients: ["kunde@example.com"]));
        Assert.True(updated.GetProperty("body_verified").GetBoolean());
        plain = Item(plainId);
        Assert.Equal(("Neuer Betreff", "Neuer Text", "kunde@example.com"), (plain["Subject"]!.ToString(), plain["ViewData"]!.ToString(), plain["Recipients"]![0]!["Text"]!.ToString()));
        // A source write is checked against the rendered view: visible text verifies, an empty body does not.
        Assert.True(Composition.Json(await compose.UpdateDraft(plainId, source_html: "<html><body><p>Quelle</p></body></html>")).GetProperty("body_verified").GetBoolean());
        // An empty body yields rendered_view_empty instead of a verified body.
        Assert.True(Composition.Json(await compose.UpdateDraft(plainId, source_html: "<html><body></body></html>")).GetProperty("rendered_view_empty").GetBoolean());
        // An unknown user field name is refused with a message mentioning FieldRef rather than
        // being dropped silently.
        Assert.Contains("FieldRef", Composition.Json(await compose.CreateItem("email", "Feld", Json($"{group}"), draft: true,
            user_fields: new Dictionary<string, string> { ["Unbekannt"] = "x" })).GetProperty("message").GetString());
    }

    [Fact]
    public async Task Sending_needs_the_send_gate_a_reply_keeps_the_thread_and_the_question_is_marked()
    {
        long topic;
        // Group and topic are created first so that the compositions started below load them.
        await using (var admin = await Composition.StartAsync(standIn))
        {
            await GroupAsync(admin, "Support");
            topic = Composition.Json(await admin.Tool<ClassificationCapabilityTools>().CreateTopic("Anfrage")).GetProperty("id").GetInt64();
        }
        // This composition has no send flag, so create_item without draft: true, which would send,
        // is refused with send_not_allowed.
        await using (var closed = await Composition.StartAsync(standIn))
        {
            var refused = Composition.Json(await closed.Tool<CommunicationCapabilityTools>().CreateItem("email", "Los", Json("\"Support\""), body_text: "x", recipients: ["a@example.com"]));
            Assert.Equal("send_not_allowed", refused.GetProperty("error").GetString());
        }
        // Only this composition is started with GREYHOUND_MCP_ALLOW_SEND set to true, so sending
        // is allowed here.
        await using var c = await Composition.StartAsync(standIn, ("GREYHOUND_MCP_ALLOW_SEND", "true"));
        var compose = c.Tool<CommunicationCapabilityTools>();
        var firstId = Id(await compose.CreateItem("email", "Frage", Json("\"Support\""), body_text: "Wie geht das?", recipients: ["kunde@example.com"]));
        var first = Item(firstId);
        // Checks that bit 64 of Flags is set on the sent item.
        Assert.Equal(64L, (long)first["Flags"]! & 64);
        var replyId = Id(await compose.CreateItem("email", "Re: Frage", Json("\"Support\""), body_text: "So.", recipients: ["kunde@example.com"], reply_to_item_id: firstId));
        var reply = Item(replyId);
        // A reply given reply_to_item_id takes the first item's thread Number and points back to
        // it through RefID.
        Assert.Equal((first["Number"]!.ToString(), firstId), (reply["Number"]!.ToString(), (long)reply["RefID"]!));
        var items = c.Tool<ItemCapabilityTools>();
        Assert.Equal("answer", Composition.Json(await items.GetItem(replyId)).GetProperty("state").GetString());
        // Exactly one Support item is in the answer state, so the first item is not counted there.
        Assert.Equal(1, Composition.Json(await items.CountItems(groups: ["Support"], states: ["answer"])).GetProperty("count").GetInt32());

        // set_item_question resolves the topic by name and stores the remark; the first item then
        // has State 2 and the remark as its first entry.
        Assert.True(Composition.Json(await compose.SetItemQuestion(firstId, topic: Json("\"Anfrage\""), remark: "beantwortet")).GetProperty("ok").GetBoolean());
        first = Item(firstId);
        Assert.Equal((2L, topic, "beantwortet"), ((long)first["State"]!, (long)first["TopicRef"]!, first["Remarks"]![0]!["Text"]!.ToString()));

        // Harmless mistakes: a sent e-mail is neither a draft nor a note.
        Assert.Contains("kein Entwurf", Composition.Json(await compose.UpdateDraft(firstId, subject: "x")).GetProperty("message").GetString());
        // update_item on an e-mail answers backend_operation_unsupported; the note test below
        // shows it working on a note.
        Assert.Equal("backend_operation_unsupported", Composition.Json(await compose.UpdateItem(firstId, subject: "x")).GetProperty("error").GetString());
    }

    [Fact]
    public async Task A_note_is_changed_with_update_item_and_deleted_permanently()
    {
        // The group is created in a composition of its own and is visible only to the composition
        // started after it.
        await using (var admin = await Composition.StartAsync(standIn)) await GroupAsync(admin, "Intern");
        await using var c = await Composition.StartAsync(standIn);
        var compose = c.Tool<CommunicationCapabilityTools>();
        var noteId = Id(await compose.CreateItem("note", "Notiz", Json("\"Intern\""), body_text: "Erster Stand"));

        var changed = Composition.Json(await compose.UpdateItem(noteId, subject: "Notiz neu", body_text: "Zweiter Stand"));
        // updated_fields names exactly the fields changed, in the order subject, body.
        Assert.Equal("[\"subject\",\"body\"]", changed.GetProperty("updated_fields").GetRawText());
        var note = Item(noteId);
        Assert.Equal(("Notiz neu", "Zweiter Stand"), (note["Subject"]!.ToString(), note["Properties"]!["Note"]!["ViewData"]!.ToString()));

        Assert.True(Composition.Json(await compose.DeleteItemPermanent(noteId)).GetProperty("ok").GetBoolean());
        // The check reads the raw Items table, so the row itself must be gone and not merely
        // hidden from tools.
        lock (standIn.Store.Sync) Assert.False(standIn.Store.Table("Items").ContainsKey(noteId));
    }

    private static async Task<long> GroupAsync(Composition admin, string name) =>
        Composition.Json(await admin.Tool<AdministrationCapabilityTools>().CreateGroup(name, email: $"{name.ToLowerInvariant()}@example.com")).GetProperty("id").GetInt64();

    /// <summary>
    /// Writes a template row straight into the Templates table instead of calling create_template;
    /// defaultKinds 1 makes it the group's default as relied on above, 0 does not.
    /// </summary>
    private long SeedTemplate(string name, long group, long defaultKinds)
    {
        lock (standIn.Store.Sync)
        {
            // Taking the id and writing the row under the same lock means no other user of the
            // shared store sees the id without its row.
            var id = standIn.Store.NewId();
            standIn.Store.Table("Templates")[id] = JsonNode.Parse($$"""{"ID":{{id}},"Name":"{{name}}","Kinds":1,"Groups":[{"GroupRef":{{group}},"DefaultKinds":{{defaultKinds}}}]}""")!.AsObject();
            return id;
        }
    }

    /// <summary>
    /// Clone detaches the element from its JsonDocument, so the element stays usable on its own
    /// after this method returns.
    /// </summary>
    private static JsonElement Json(string json) => JsonDocument.Parse(json).RootElement.Clone();

    /// <summary>
    /// Fails the test, showing the raw JSON, unless the result carries item_id and ok is true;
    /// otherwise it returns the id.
    /// </summary>
    private static long Id(object result)
    {
        var json = Composition.Json(result);
        Assert.True(json.TryGetProperty("item_id", out var id) && json.GetProperty("ok").GetBoolean(), json.GetRawText());
        return id.GetInt64();
    }

    private JsonObject Item(long id)
    {
        // DeepClone copies the row while the lock is held, so the test works on a snapshot that
        // later store writes do not change.
        lock (standIn.Store.Sync) return (JsonObject)standIn.Store.Get("Items", id, "Item").DeepClone();
    }
}
