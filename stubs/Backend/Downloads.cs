// Stand-in for the groupware backend (not the real server): the four download paths.
// ItemsRender and ItemsThumbnail stand in for the server's renderer, which is not rebuilt: a minimal PDF of
// the item's text and a small grey JPEG, just enough for the callers to run.
using System.Text;
using System.Text.Json.Nodes;

namespace Greyhound.Backend;

public static class Downloads
{
    /// <summary>GET routes with the RPC's authentication; each answers bytes, Content-Type and Content-Disposition.</summary>
    public static void Map(WebApplication app)
    {
        app.MapGet("/json/ItemsAttachment/{id}", (string id, HttpContext context, Store store) => Send(context, store, () =>
        {
            var attachment = store.Get(Items.AttachmentTable, Store.Reference(id, "ID")!.Value, "Attachment");
            return (Convert.FromBase64String(attachment["Data"]!.ToString()), attachment["ContentType"]?.ToString() ?? "application/octet-stream", attachment["Name"]!.ToString());
        }));
        app.MapGet("/json/ItemsOriginalEml/{id}", (string id, HttpContext context, Store store) => Send(context, store, () =>
        {
            var item = ItemOf(store, id);
            if (Store.Reference(item["Kind"], "Kind") != 0) throw BackendError.BadRequest($"Item {item["ID"]} is not an e-mail.");
            return (Eml(store, item), "message/rfc822", $"{item["Subject"]}.eml");
        }));
        app.MapGet("/rest/v1/download/ItemsRender", (string? id, string? format, HttpContext context, Store store) => Send(context, store, () =>
        {
            var item = ItemOf(store, id);
            if (format != "pdf") throw BackendError.BadRequest($"Unknown format {format}.");
            return (Pdf([item["Subject"]?.ToString() ?? "", .. Body(item).Split('\n')]), "application/pdf", $"{item["Subject"]}.pdf");
        }));
        app.MapGet("/json/ItemsThumbnail/{id}", (string id, HttpContext context, Store store) => Send(context, store, () =>
        {
            var item = ItemOf(store, id);
            return (Thumbnail, "image/jpeg", $"{item["ID"]}.jpg");
        }));
    }

    private static IResult Send(HttpContext context, Store store, Func<(byte[] Bytes, string ContentType, string Name)> download)
    {
        IResult? file = null;
        var answer = StandInApp.Answer(context, store, _ =>
        {
            var (bytes, contentType, name) = download();
            file = Results.File(bytes, contentType, name.Trim());
            return null;
        });
        return file ?? answer;
    }

    private static JsonObject ItemOf(Store store, string? id) =>
        store.Get(Items.Table, Store.Reference(id, "id") ?? throw BackendError.BadRequest("id is required."), "Item");

    private static string Address(JsonNode? node) => node is JsonObject address ? address["Text"]?.ToString() ?? "" : node?.ToString() ?? "";

    private static string Addresses(JsonNode? node) =>
        string.Join(", ", (node as JsonArray ?? []).Select(Address).Where(text => !string.IsNullOrWhiteSpace(text)));

    private static JsonObject? Properties(JsonObject item) =>
        item["Properties"] is JsonObject properties ? properties.Select(pair => pair.Value).OfType<JsonObject>().FirstOrDefault() : null;

    private static string Body(JsonObject item) => (item["ViewData"] ?? Properties(item)?["ViewData"])?.ToString() ?? "";

    /// <summary>The e-mail as RFC 5322 text: headers, the body (HTML when stored, else plain) and every attachment, base64.</summary>
    private static byte[] Eml(Store store, JsonObject item)
    {
        var email = Properties(item);
        var boundary = $"=_item{item["ID"]}";
        var date = DateTimeOffset.FromUnixTimeSeconds(Store.Reference(item["StartDate"] ?? item["Created"], "StartDate") ?? 0);
        // An outgoing e-mail has no From of its own: its group is the sender.
        var from = Address(item["From"]) is { Length: > 0 } sender ? sender
            : store.Table("Groups").GetValueOrDefault(Store.Reference(item["GroupRef"], "GroupRef") ?? 0)?["Email"]?.ToString();
        var text = new StringBuilder()
            .Append($"From: {from}\r\nTo: {Addresses(item["Recipients"])}\r\n")
            .Append(email?["CC"] is JsonArray cc && cc.Count > 0 ? $"Cc: {Addresses(cc)}\r\n" : "")
            .Append($"Subject: =?utf-8?B?{Convert.ToBase64String(Encoding.UTF8.GetBytes(item["Subject"]?.ToString() ?? ""))}?=\r\n")
            .Append($"Date: {date:r}\r\nMessage-ID: <{email?["MessageID"]?.ToString().Trim('<', '>') ?? $"item{item["ID"]}@stand-in.invalid"}>\r\n")
            .Append($"MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"{boundary}\"\r\n\r\n");
        var html = email?["EditorData"]?.ToString();
        Part(text, boundary, html is null ? "text/plain; charset=utf-8" : "text/html; charset=utf-8", null, Encoding.UTF8.GetBytes(html ?? Body(item)));
        foreach (var attachment in Items.AttachmentsOf(store, (long)item["ID"]!))
            Part(text, boundary, $"{attachment["ContentType"]}; name=\"{attachment["Name"]}\"", attachment["Name"]?.ToString(), Convert.FromBase64String(attachment["Data"]!.ToString()));
        return Encoding.UTF8.GetBytes(text.Append($"--{boundary}--\r\n").ToString());
    }

    private static void Part(StringBuilder text, string boundary, string contentType, string? fileName, byte[] data) => text
        .Append($"--{boundary}\r\nContent-Type: {contentType}\r\nContent-Transfer-Encoding: base64\r\n")
        .Append(fileName is null ? "" : $"Content-Disposition: attachment; filename=\"{fileName}\"\r\n")
        .Append($"\r\n{Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks)}\r\n");

    /// <summary>Renderer stand-in: a one-page PDF with the given lines in Helvetica (Latin-1).</summary>
    private static byte[] Pdf(IEnumerable<string> lines)
    {
        var content = "BT /F1 11 Tf 50 800 Td 14 TL " + string.Concat(lines.Select(line =>
            "(" + line.TrimEnd('\r').Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T* ")) + "ET";
        string[] objects =
        [
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
            $"<< /Length {Encoding.Latin1.GetByteCount(content)} >>\nstream\n{content}\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
        ];
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n").Append(string.Concat(offsets.Select(offset => $"{offset:D10} 00000 n \n")));
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.Latin1.GetBytes(pdf.ToString());
    }

    /// <summary>Renderer stand-in: an 8x8 mid-grey baseline JPEG (one DC and one AC code, both "0").</summary>
    private static readonly byte[] Thumbnail =
    [
        0xFF, 0xD8,
        0xFF, 0xDB, 0x00, 0x43, 0x00, .. Enumerable.Repeat((byte)1, 64),
        0xFF, 0xC0, 0x00, 0x0B, 0x08, 0x00, 0x08, 0x00, 0x08, 0x01, 0x01, 0x11, 0x00,
        0xFF, 0xC4, 0x00, 0x14, 0x00, 0x01, .. new byte[15], 0x00,
        0xFF, 0xC4, 0x00, 0x14, 0x10, 0x01, .. new byte[15], 0x00,
        0xFF, 0xDA, 0x00, 0x08, 0x01, 0x01, 0x00, 0x00, 0x3F, 0x00,
        0x3F,
        0xFF, 0xD9,
    ];
}
