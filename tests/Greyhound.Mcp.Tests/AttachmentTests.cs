/*
 * Tests the attachment and document tools against items written directly into the fixture's store,
 * because no tool can create incoming mail. Item builds a message row and its attachments under
 * the store lock and returns their ids. Call then starts a fresh composition for each tool call,
 * so an environment setting such as GREYHOUND_MCP_DOWNLOAD_DIR applies to that one call only. The
 * tests check the JSON each tool returns: inline base64, a saved file, a built .eml, the chosen
 * letter document, a thumbnail, a refusal and a 404.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Greyhound.Backend;
using Greyhound.Mcp.Tests.Support;
using Greyhound.Mcp.Tools.Attachments;

namespace Greyhound.Mcp.Tests;

/// <summary>The attachment and document tools on items made in the stand-in's store (incoming mail no tool can make).</summary>
public sealed class AttachmentTests(StandIn standIn) : IClassFixture<StandIn>, IDisposable
{
    /// <summary>
    /// The GUID suffix gives each test instance its own directory, so saved files from other runs
    /// never collide. The directory exists only if a tool saved into it, which is why Dispose
    /// checks for it before deleting.
    /// </summary>
    private readonly string downloadDir = Path.Combine(Path.GetTempPath(), $"greyhound-downloads-{Guid.NewGuid():N}");

    /// <summary>
    /// xUnit makes a new instance of the class for every test, so this runs after each test and
    /// removes the directory and everything in it.
    /// </summary>
    public void Dispose()
    {
        if (Directory.Exists(downloadDir)) Directory.Delete(downloadDir, true);
    }

    /// <summary>
    /// Returns the new item id and the attachment ids in the order AttachmentsOf yields them. The
    /// tests index attachments[0] and [1], relying on that order matching the order of the files
    /// passed in.
    /// </summary>
    private (long Item, long[] Attachments) Item(int kind, string subject, params (string Name, byte[] Data)[] files)
    {
        var store = standIn.Store;
        // Holding store.Sync across id allocation, the row write and the attachment read keeps
        // other requests from seeing a half-built item.
        lock (store.Sync)
        {
            var id = store.NewId();
            // From, Recipients and ViewData are set because the .eml and rendered-letter tests
            // expect them back in their output.
            store.Table(Items.Table)[id] = new JsonObject
            {
                ["ID"] = id, ["Kind"] = kind, ["Subject"] = subject, ["State"] = 0, ["Flags"] = 0, ["UserRef"] = 1,
                ["Created"] = 1700000000, ["StartDate"] = 1700000000, ["From"] = new JsonObject { ["Text"] = "Anna Kundin <anna@example.org>" },
                ["Recipients"] = new JsonArray(new JsonObject { ["Text"] = "service@example.com" }), ["ViewData"] = "Guten Tag,\nanbei die Unterlagen.",
            };
            // Each file goes through Items.AddAttachment, so the attachment rows are stored the
            // way the backend reads them.
            foreach (var (name, data) in files) Items.AddAttachment(store, id, name, data);
            return (id, Items.AttachmentsOf(store, id).Select(row => (long)row["ID"]!).ToArray());
        }
    }

    /// <summary>
    /// The composition is disposed as soon as the single tool call returns. This is why two calls
    /// in one test can run with different download-directory settings.
    /// </summary>
    private async Task<JsonElement> Call(Func<AttachmentCapabilityTools, Task<object?>> tool, params (string, string)[] environment)
    {
        await using var composition = await Composition.StartAsync(standIn, environment);
        return Composition.Json(await tool(composition.Tool<AttachmentCapabilityTools>()));
    }

    [Fact]
    public async Task Download_attachment_inlines_a_small_file_and_saves_a_large_one_in_the_download_dir()
    {
        // Makes 40,000 bytes cycling through 0 to 255. The test expects this file to be saved to
        // disk, while the 14-byte text file comes back inline.
        var large = Enumerable.Range(0, 40_000).Select(i => (byte)i).ToArray();
        var (_, attachments) = Item(0, "Rechnung", ("rechnung.txt", "Betrag: 12 EUR"u8.ToArray()), ("scan.pdf", large));

        // No download directory is configured for this call. The small file is expected inline as
        // base64, with text/plain as its content type.
        var inline = await Call(tools => tools.DownloadAttachment(attachments[0]));
        Assert.Equal("rechnung.txt", inline.GetProperty("filename").GetString());
        Assert.Equal("text/plain", inline.GetProperty("content_type").GetString());
        Assert.Equal("Betrag: 12 EUR", Encoding.UTF8.GetString(Convert.FromBase64String(inline.GetProperty("base64").GetString()!)));

        // With the download directory set, the large file is expected under its attachment name in
        // that directory. The result reports local_path and size_bytes for it.
        var saved = await Call(tools => tools.DownloadAttachment(attachments[1]), ("GREYHOUND_MCP_DOWNLOAD_DIR", downloadDir));
        Assert.Equal(Path.Combine(downloadDir, "scan.pdf"), saved.GetProperty("local_path").GetString());
        Assert.Equal(large, File.ReadAllBytes(Path.Combine(downloadDir, "scan.pdf")));
        Assert.Equal(40_000, saved.GetProperty("size_bytes").GetInt32());
    }

    [Fact]
    public async Task Get_email_eml_builds_the_message_with_its_attachment()
    {
        var (item, _) = Item(0, "Anfrage Angebot", ("angebot.txt", "Position 1"u8.ToArray()));
        // The expected .eml has CRLF-separated headers, the attachment as a named attachment part,
        // and the body text base64-encoded.
        var eml = await Call(tools => tools.GetEmailEml(item));
        Assert.Equal("message/rfc822", eml.GetProperty("content_type").GetString());
        Assert.Equal("Anfrage Angebot.eml", eml.GetProperty("filename").GetString());
        var text = Encoding.UTF8.GetString(Convert.FromBase64String(eml.GetProperty("base64").GetString()!));
        Assert.Contains("From: Anna Kundin <anna@example.org>\r\nTo: service@example.com\r\n", text);
        Assert.Contains("Content-Disposition: attachment; filename=\"angebot.txt\"", text);
        Assert.Contains(Convert.ToBase64String("Guten Tag,\nanbei die Unterlagen."u8.ToArray()), text);
    }

    [Fact]
    public async Task Get_letter_document_takes_the_original_attachment_else_the_rendered_pdf()
    {
        // Kind 2 item with two attachments. The .pdf, the second one, is expected to be chosen as
        // the original, and all_attachments lists both.
        var (scanned, attachments) = Item(2, "Brief mit Scan", ("brief.dif", [1, 2, 3]), ("brief.pdf", "%PDF-scan"u8.ToArray()));
        var original = await Call(tools => tools.GetLetterDocument(scanned));
        Assert.Equal(attachments[1], original.GetProperty("id").GetInt64());
        Assert.Equal("%PDF-scan", Encoding.UTF8.GetString(Convert.FromBase64String(original.GetProperty("base64").GetString()!)));
        Assert.Equal(2, original.GetProperty("all_attachments").GetArrayLength());

        // With no attachments the tool falls back to a server-rendered PDF. Latin1 maps every byte
        // to one character, so the PDF header and the text-show operator for the body's second
        // line can be matched as a string.
        var (plain, _) = Item(2, "Kündigung", []);
        var rendered = await Call(tools => tools.GetLetterDocument(plain));
        Assert.Equal("application/pdf", rendered.GetProperty("content_type").GetString());
        Assert.StartsWith("Server-Render", rendered.GetProperty("selection_reason").GetString());
        var pdf = Encoding.Latin1.GetString(Convert.FromBase64String(rendered.GetProperty("base64").GetString()!));
        Assert.StartsWith("%PDF-", pdf);
        Assert.Contains("(anbei die Unterlagen.) Tj", pdf);
    }

    [Fact]
    public async Task Get_attachment_thumbnail_inlines_a_jpeg()
    {
        // The item has no attachments, and only the JPEG start-of-image marker 0xFF 0xD8 is
        // checked in the result.
        var (item, _) = Item(0, "Foto");
        var thumbnail = await Call(tools => tools.GetAttachmentThumbnail(item, 128));
        Assert.Equal("image/jpeg", thumbnail.GetProperty("content_type").GetString());
        Assert.Equal([0xFF, 0xD8], Convert.FromBase64String(thumbnail.GetProperty("base64").GetString()!)[..2]);
    }

    [Fact]
    public async Task A_save_dir_outside_the_download_dir_is_refused_and_an_unknown_attachment_fails()
    {
        var (_, attachments) = Item(0, "Vertrag", ("vertrag.txt", "Text"u8.ToArray()));
        // A sibling temp path outside downloadDir. The tool must answer with a message and must
        // not create the directory.
        var outside = Path.Combine(Path.GetTempPath(), $"greyhound-elsewhere-{Guid.NewGuid():N}");
        var refused = await Call(tools => tools.DownloadAttachment(attachments[0], outside), ("GREYHOUND_MCP_DOWNLOAD_DIR", downloadDir));
        Assert.Contains("inside the configured download directory", refused.GetRawText());
        Assert.False(Directory.Exists(outside));

        // An id that was never created. The backend's 404 surfaces as a thrown
        // HttpRequestException carrying StatusCode NotFound, not as a JSON error result.
        var failure = await Assert.ThrowsAsync<HttpRequestException>(() => Call(tools => tools.DownloadAttachment(999_999)));
        Assert.Equal(HttpStatusCode.NotFound, failure.StatusCode);
    }
}
