/*
 * Takes one contact through its whole life using the contact, communication, metadata and
 * classification tools together. A group is made in an admin composition. A fresh composition then
 * creates the contact and a draft e-mail to its address. The test searches by name, address and
 * remark, then updates the company and links and unlinks the e-mail. It also looks up
 * correspondence by address and deletes the contact.
 */
using System.Text.Json;
using Greyhound.Mcp.Tests.Support;
using Greyhound.Mcp.Tools.Administration;
using Greyhound.Mcp.Tools.Classification;
using Greyhound.Mcp.Tools.Communication;
using Greyhound.Mcp.Tools.Contacts;
using Greyhound.Mcp.Tools.Metadata;

namespace Greyhound.Mcp.Tests;

/// <summary>Job 4: contacts, found, changed, linked to an item, unlinked and deleted through the tools.</summary>
public sealed class ContactTests(StandIn standIn) : IClassFixture<StandIn>
{
    /// <summary>
    /// Serializes any value into a JsonElement, the form the tools take for structured arguments
    /// such as emails and phones; a plain string becomes a JSON string naming the group.
    /// </summary>
    private static JsonElement Json(object value) => JsonSerializer.SerializeToElement(value);

    /// <summary>
    /// Collects the id of each entry in the items array, keeping the result order.
    /// </summary>
    private static long[] Ids(JsonElement result) => [.. result.GetProperty("items").EnumerateArray().Select(item => item.GetProperty("id").GetInt64())];

    [Fact]
    public async Task A_contact_is_created_found_updated_linked_to_an_item_unlinked_and_deleted()
    {
        await using (var admin = await Composition.StartAsync(standIn))
            await admin.Tool<AdministrationCapabilityTools>().CreateGroup("Kunden", "kunden@firma.example");
        await using var composition = await Composition.StartAsync(standIn);
        var contacts = composition.Tool<ContactCapabilityTools>();
        var created = Composition.Json(await contacts.CreateContact("Kunden", "Anna", "Berg", "Bergbau GmbH",
            emails: Json(new[] { new { value = "anna@bergbau.example", category = "business", preferred = true } }),
            phones: Json(new[] { new { value = "+49 30 123456" } })));
        // create_contact answers with an item_ids array, and the new contact is its first entry.
        var contact = created.GetProperty("item_ids")[0].GetInt64();
        var mail = Composition.Json(await composition.Tool<CommunicationCapabilityTools>().CreateItem("email", "Angebot", Json("Kunden"),
            body_text: "Hallo Anna", recipients: ["anna@bergbau.example"], draft: true)).GetProperty("item_id").GetInt64();

        var byName = Composition.Json(await contacts.SearchContacts("Berg")).GetProperty("contacts")[0];
        // The name joins first name and last name, with the company in parentheses.
        Assert.Equal("Anna Berg (Bergbau GmbH)", byName.GetProperty("name").GetString());
        // com_links lists the e-mail link before the phone link.
        Assert.Equal(["email", "phone"], byName.GetProperty("com_links").EnumerateArray().Select(link => link.GetProperty("kind").GetString()));
        Assert.Equal(contact, Composition.Json(await contacts.SearchContacts("anna@bergbau.example")).GetProperty("contacts")[0].GetProperty("id").GetInt64());
        // Without search_in the remarks are searched too; kinds keeps only the links of those kinds.
        await composition.Tool<MetadataCapabilityTools>().AddRemark(contact, "Stammkundin seit Jahren");
        // The lower-case search text still finds the remark, and kinds keeps only the phone link
        // in com_links.
        var byRemark = Composition.Json(await contacts.SearchContacts("stammkundin", kinds: ["phone"])).GetProperty("contacts")[0];
        Assert.Equal(contact, byRemark.GetProperty("id").GetInt64());
        Assert.Equal(["phone"], byRemark.GetProperty("com_links").EnumerateArray().Select(link => link.GetProperty("kind").GetString()));

        Assert.True(Composition.Json(await contacts.UpdateContact(contact, company: "Bergwerk AG")).GetProperty("ok").GetBoolean());
        Assert.Equal("Anna Berg (Bergwerk AG)", Composition.Json(await contacts.SearchContacts("bergwerk")).GetProperty("contacts")[0].GetProperty("name").GetString());

        var classification = composition.Tool<ClassificationCapabilityTools>();
        Assert.True(Composition.Json(await classification.AddItemContact(mail, contact)).GetProperty("ok").GetBoolean());
        // In history mode the contact is found through the address, and only items linked to it
        // are listed, here just the draft mail.
        var history = Composition.Json(await contacts.ListCorrespondence("anna@bergbau.example", "history"));
        Assert.Equal(contact, history.GetProperty("contact").GetProperty("id").GetInt64());
        Assert.Equal([mail], Ids(history));
        // Without a mode the address itself is searched, so the mail is among the items and the
        // contact is reported as contact_found.
        var search = Composition.Json(await contacts.ListCorrespondence("anna@bergbau.example"));
        Assert.Contains(mail, Ids(search));
        Assert.Equal(contact, search.GetProperty("contact_found").GetProperty("id").GetInt64());

        Assert.True(Composition.Json(await classification.DeleteItemContact(mail, contact)).GetProperty("ok").GetBoolean());
        // Once unlinked, history finds no contact and contact comes back as JSON null.
        Assert.Equal(JsonValueKind.Null, Composition.Json(await contacts.ListCorrespondence("anna@bergbau.example", "history")).GetProperty("contact").ValueKind);

        // update_contact on an item that is not a contact answers with a message naming that item.
        Assert.Contains($"Item {mail} is not a contact", Composition.Json(await contacts.UpdateContact(mail, company: "X")).GetProperty("message").GetString());
        var deleted = Composition.Json(await contacts.DeleteContact(contact));
        // delete_contact reports that the contact was deleted permanently.
        Assert.True(deleted.GetProperty("permanently_deleted").GetBoolean());
    }
}
