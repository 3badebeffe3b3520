/*
 * Exposes four attachment operations as MCP server tools, each forwarding its arguments unchanged
 * to an injected IAttachmentService and returning the service's result. Tool descriptions come
 * from string constants in AttachmentToolMetadata, which must be compile-time constants to be used
 * inside the Description attributes. The same class also holds a JSON input schema per tool name.
 */
using Greyhound.Mcp.Services;
using ModelContextProtocol.Server;
using System.ComponentModel;

namespace Greyhound.Mcp.Tools.Attachments;

/// <summary>Anhang-Download, Brief/Fax als PDF, .eml-Download, Thumbnails.</summary>
[McpServerToolType]
public sealed class AttachmentCapabilityTools
{
    /// <summary>
    /// Injected through the constructor; every tool method delegates here and adds no validation or
    /// logic of its own.
    /// </summary>
    private readonly IAttachmentService service;
    public AttachmentCapabilityTools(IAttachmentService service) => this.service = service;

    /// <summary>
    /// The snake_case parameter names match the property names in the matching schema in Schemas. A
    /// missing save_dir reaches the service as null.
    /// </summary>
    [McpServerTool(Name = "download_attachment")]
    [Description(AttachmentToolMetadata.DownloadAttachmentDescription)]
    public Task<object?> DownloadAttachment(long attachment_id, string? save_dir = null) =>
        service.DownloadAttachmentAsync(attachment_id, save_dir);

    /// <summary>
    /// Takes an item id rather than an attachment id, like the other two item-based tools.
    /// </summary>
    [McpServerTool(Name = "get_letter_document")]
    [Description(AttachmentToolMetadata.GetLetterDocumentDescription)]
    public Task<object?> GetLetterDocument(long item_id, string? save_dir = null) => service.GetLetterDocumentAsync(item_id, save_dir);

    /// <summary>
    /// Returns the service task directly, without awaiting it, so any exception surfaces to the
    /// caller through that task.
    /// </summary>
    [McpServerTool(Name = "get_email_eml")]
    [Description(AttachmentToolMetadata.GetEmailEmlDescription)]
    public Task<object?> GetEmailEml(long item_id, string? save_dir = null) => service.GetEmailEmlAsync(item_id, save_dir);

    /// <summary>
    /// The method applies no default size of its own. An omitted size reaches the service as null,
    /// even though the schema advertises 256.
    /// </summary>
    [McpServerTool(Name = "get_attachment_thumbnail")]
    [Description(AttachmentToolMetadata.GetAttachmentThumbnailDescription)]
    public Task<object?> GetAttachmentThumbnail(long item_id, int? size = null) => service.GetAttachmentThumbnailAsync(item_id, size);
}

/// <summary>
/// Groups the tool text and schemas. The key strings in Schemas repeat the Name values from the
/// attributes above, so renaming a tool means changing both places.
/// </summary>
public static class AttachmentToolMetadata
{
    /// <summary>
    /// The description tells clients how save_dir is handled in stdio and HTTP modes and about the
    /// 32 KiB Base64 limit. The code in this class enforces none of this.
    /// </summary>
    public const string DownloadAttachmentDescription =
        "Lädt einen Anhang aus GREYHOUND. Mit save_dir speichert das Tool die Datei lokal und liefert local_path, Dateiname und Metadaten. " +
        "Im lokalen stdio-Modus ist jeder absolute save_dir erlaubt. Im HTTP-Modus muss save_dir innerhalb von GREYHOUND_MCP_DOWNLOAD_DIR liegen; " +
        "ohne diese Konfiguration wird ein Speicherziel abgelehnt. Ohne Speicherziel wird nur eine Datei bis 32 KiB als Base64 zurückgegeben; größere Inhalte liefern Größe und einen Konfigurationshinweis statt den Antwortkontext zu überfüllen.";

    public const string GetLetterDocumentDescription =
        "Liefert einen Brief/Fax als anzeigbares PDF. Mit save_dir wird die Datei lokal gespeichert und local_path zurückgegeben. " +
        "Im lokalen stdio-Modus ist jeder absolute save_dir erlaubt. Im HTTP-Modus muss save_dir innerhalb von GREYHOUND_MCP_DOWNLOAD_DIR liegen. " +
        "Existiert ein Original-Anhang (z.B. ein empfangenes Fax-PDF), wird dieser genutzt; sonst wird das Item serverseitig zu einem echten PDF gerendert. " +
        "Das rohe DIF wird nie zurückgegeben. Ohne Speicherziel gilt die 32-KiB-Base64-Grenze. Für eine Bild-Vorschau stattdessen get_attachment_thumbnail.";

    /// <summary>
    /// A single concatenation-free constant, unlike the others, which are built with + and still
    /// count as constants.
    /// </summary>
    public const string GetEmailEmlDescription = "Lädt die Original-.eml-Datei einer E-Mail. Ist GREYHOUND_MCP_DOWNLOAD_DIR konfiguriert oder ein erlaubter save_dir angegeben, wird sie lokal gespeichert und local_path zurückgegeben; ohne Speicherziel gilt die 32-KiB-Base64-Grenze.";

    /// <summary>
    /// Steers clients toward size 128 for cards and away from loading thumbnails for every item in
    /// a list.
    /// </summary>
    public const string GetAttachmentThumbnailDescription =
        "JPEG-Thumbnail eines Items als Base64 – fürs direkte Anzeigen im LLM-Client. " +
        "Wird primär für die Card-Ausgabe genutzt (1-4 Items mit Anhängen): Ergebnis als Inline-Bild via Markdown-Data-URL einbetten: " +
        "`![Vorschau](data:image/jpeg;base64,<base64>)`. Empfohlene size für Cards: 128. Nicht für jedes Item in einer Liste laden — nur bei expliziter Card-Darstellung mit wenigen Items.";

    /// <summary>
    /// The dictionary uses an ordinal comparer, so lookups must match the tool name exactly,
    /// including case. Clone detaches each root element from its parsed JsonDocument, so the
    /// element stays valid for the lifetime of this static dictionary.
    /// </summary>
    public static IReadOnlyDictionary<string, System.Text.Json.JsonElement> Schemas { get; } = new Dictionary<string, System.Text.Json.JsonElement>(StringComparer.Ordinal)
    {
        ["download_attachment"] = System.Text.Json.JsonDocument.Parse("""{"type":"object","required":["attachment_id"],"properties":{"attachment_id":{"type":"integer"},"save_dir":{"type":"string","description":"Optional: Zielverzeichnis"}}}""").RootElement.Clone(),
        ["get_letter_document"] = System.Text.Json.JsonDocument.Parse("""{"type":"object","required":["item_id"],"properties":{"item_id":{"type":"integer"},"save_dir":{"type":"string"}}}""").RootElement.Clone(),
        ["get_email_eml"] = System.Text.Json.JsonDocument.Parse("""{"type":"object","required":["item_id"],"properties":{"item_id":{"type":"integer"},"save_dir":{"type":"string"}}}""").RootElement.Clone(),
        ["get_attachment_thumbnail"] = System.Text.Json.JsonDocument.Parse("""{"type":"object","required":["item_id"],"properties":{"item_id":{"type":"integer"},"size":{"type":"integer","default":256,"description":"Pixel-Größe"}}}""").RootElement.Clone(),
    };
}
