/*
 * Fetches attachments, letter documents, email EML files and thumbnails through the injected
 * client and turns each download into a result dictionary. Every method except the thumbnail one
 * first runs TryResolveSaveDirectory and returns its error payload if it fails. DownloadResult
 * then writes the bytes to disk, inlines them as base64, or omits them. SafeFileName supplies the
 * file name either way. The only state is the save-directory configuration fixed in the
 * constructor.
 */
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Server;
using System.Net;

namespace Greyhound.Mcp.Services;

public sealed class AttachmentService : IAttachmentService
{
    private readonly IAttachmentClient _client;
    private readonly string? _allowedSaveDirectory;
    private readonly bool _allowAnySaveDirectory;
    private const int MaxInlineDownloadBytes = 32 * 1024;
    /// <summary>
    /// With no allowed directory and allowAnySaveDirectory false, any requested save_dir is
    /// rejected and results are only inlined or omitted.
    /// </summary>
    public AttachmentService(IAttachmentClient client, string? allowedSaveDirectory = null, bool allowAnySaveDirectory = false) { _client = client; _allowedSaveDirectory = allowedSaveDirectory; _allowAnySaveDirectory = allowAnySaveDirectory; }
    public async Task<object> DownloadAttachmentAsync(long attachmentId, string? saveDirectory, CancellationToken cancellationToken = default) { if (!TryResolveSaveDirectory(saveDirectory, "download_attachment", out var resolved, out var error)) return error!; var download = await _client.Download.AttachmentAsync(attachmentId, cancellationToken); return DownloadResult(attachmentId, download, resolved, $"attachment_{attachmentId}.bin"); }
    /// <summary>
    /// Attachments with content type image/x-dif are skipped, and the one with the lowest Revision
    /// is chosen. For example, revisions 2 (application/pdf) and 1 (image/x-dif) yield revision 2.
    /// If none remain, the server-rendered letter document is downloaded as item_{itemId}.pdf
    /// instead.
    /// </summary>
    public async Task<object> GetLetterDocumentAsync(long itemId, string? saveDirectory, CancellationToken cancellationToken = default) { if (!TryResolveSaveDirectory(saveDirectory, "get_letter_document", out var resolved, out var error)) return error!; var allAttachments = await BackendResponse.AsAttachmentsAsync<IReadOnlyList<Greyhound.Mcp.GreyhoundLib.Items.RpcAttachmentItem>>(_client.Item.GetAttachmentListAsync(itemId, cancellationToken)); var attachment = allAttachments.Where(candidate => !string.Equals(candidate.ContentType, "image/x-dif", StringComparison.OrdinalIgnoreCase)).OrderBy(candidate => candidate.Revision).FirstOrDefault(); GreyhoundDownload download; if (attachment is not null) { var id = attachment.Id; download = await _client.Download.AttachmentAsync(id, cancellationToken); return AddLetterMetadata(DownloadResult(id, download, resolved, $"attachment_{id}.bin"), itemId, $"Original-Anhang (Revision {attachment.Revision}, {attachment.ContentType})", allAttachments); } download = await _client.Download.LetterDocumentAsync(itemId, cancellationToken); return AddLetterMetadata(DownloadResult(itemId, download, resolved, $"item_{itemId}.pdf"), itemId, "Server-Render (DIF -> PDF via ItemsRender, kein Original-PDF vorhanden)", allAttachments); }
    public async Task<object> GetEmailEmlAsync(long itemId, string? saveDirectory, CancellationToken cancellationToken = default) { if (!TryResolveSaveDirectory(saveDirectory, "get_email_eml", out var resolved, out var error)) return error!; var download = await _client.Download.EmailEmlAsync(itemId, cancellationToken); return DownloadResult(itemId, download, resolved, $"item_{itemId}.eml"); }
    /// <summary>
    /// No save directory is resolved, so thumbnails are never written to disk, and allowLargeInline
    /// makes them inline at any size.
    /// </summary>
    public async Task<object> GetAttachmentThumbnailAsync(long itemId, int? size, CancellationToken cancellationToken = default) { var download = await _client.Download.AttachmentThumbnailAsync(itemId, size, cancellationToken); return DownloadResult(itemId, download, null, $"item_{itemId}.jpg", allowLargeInline: true); }

    /// <summary>
    /// Appends item_id, selection_reason and all_attachments to the download result. ToDictionary
    /// throws on duplicate keys, so these names must stay distinct from the keys DownloadResult
    /// produces.
    /// </summary>
    private static Dictionary<string, object> AddLetterMetadata(object result, long itemId, string selectionReason, IReadOnlyList<BackendAttachment> attachments) => ((IReadOnlyDictionary<string, object?>)result).Concat(new Dictionary<string, object?> { ["item_id"] = itemId, ["selection_reason"] = selectionReason, ["all_attachments"] = attachments.Select(attachment => new Dictionary<string, object?> { ["id"] = attachment.Id, ["name"] = attachment.Name, ["revision"] = attachment.Revision, ["content_type"] = attachment.ContentType, ["size"] = attachment.Size }).ToArray() }).ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.Ordinal)!;

    /// <summary>
    /// The outcome depends on saveDirectory and size. With a directory, the file is saved and
    /// local_path is returned. Without one, small or allowed payloads come back as base64, and
    /// anything else gets download_required plus a message.
    /// </summary>
    private static Dictionary<string, object?> DownloadResult(long id, GreyhoundDownload download, string? saveDirectory, string fallbackFileName, bool allowLargeInline = false)
    {
        var fileName = SafeFileName(download.FileName, fallbackFileName);
        var contentType = download.ContentType ?? "application/octet-stream";
        if (!string.IsNullOrWhiteSpace(saveDirectory))
        {
            // CreateDirectory also creates missing parent directories and does nothing if the
            // directory already exists.
            Directory.CreateDirectory(saveDirectory);
            var fullPath = Path.Combine(saveDirectory, fileName);
            // An existing file with the same name is overwritten.
            File.WriteAllBytes(fullPath, download.Bytes);
            return new() { ["id"] = id, ["filename"] = fileName, ["content_type"] = contentType, ["size_bytes"] = download.Bytes.Length, ["local_path"] = fullPath };
        }

        // MCP tools are request/response. Never inline large archives as base64: that
        // can exhaust memory/context. Configure GREYHOUND_MCP_DOWNLOAD_DIR to enable local saving.
        if (allowLargeInline || download.Bytes.Length <= MaxInlineDownloadBytes)
            return new() { ["id"] = id, ["filename"] = fileName, ["content_type"] = contentType, ["size_bytes"] = download.Bytes.Length, ["base64"] = Convert.ToBase64String(download.Bytes) };
        // The limit is 32 * 1024 = 32768 bytes. A 32768-byte file is inlined, while 32769 bytes
        // lands here.
        return new() { ["id"] = id, ["filename"] = fileName, ["content_type"] = contentType, ["size_bytes"] = download.Bytes.Length, ["download_required"] = true, ["message"] = "File content was omitted because it exceeds the inline download limit. Configure GREYHOUND_MCP_DOWNLOAD_DIR or provide an allowed save_dir." };
    }

    private static string SafeFileName(string? value, string fallback)
    {
        // Surrounding quotes from header-style names are removed, so "report.pdf" in double quotes
        // becomes report.pdf.
        var raw = (value ?? fallback).Trim('"', '\'');
        // Normalize percent-decoding closed by repeated iteration. Only the final basename is used,
        // so traversal and absolute paths cannot survive into a saved filename.
        for (var decodePass = 0; decodePass < 3 && raw.Contains('%', StringComparison.Ordinal); decodePass++)
        {
            // The loop runs at most three passes. For example, %252e%252e%252fx becomes
            // %2e%2e%2fx, then ../x, and GetFileName then keeps only x. WebUtility.UrlDecode also
            // turns '+' into a space.
            string decoded;
            try
            {
                decoded = WebUtility.UrlDecode(raw);
                // Uri.UnescapeDataString is tried only when UrlDecode changed nothing.
                if (decoded == raw)
                    decoded = Uri.UnescapeDataString(raw);
            }
            catch
            {
                // On a decoding exception, the last successfully decoded value is kept.
                break;
            }
            if (decoded == raw)
                break;
            raw = decoded;
        }
        // Trimming dots and spaces turns names like ".." into an empty string, which falls back
        // below.
        var name = System.IO.Path.GetFileName(raw).Trim(' ', '.');
        if (string.IsNullOrWhiteSpace(name)) return fallback;
        // Each character that is invalid in a file name on the current platform is replaced with
        // '_'.
        var clean = new string(name.Select(character => Path.GetInvalidFileNameChars().Contains(character) ? '_' : character).ToArray());
        return string.IsNullOrWhiteSpace(clean) ? fallback : clean;
    }

    private bool TryResolveSaveDirectory(string? requested, string tool, out string? resolved, out Dictionary<string, object>? error)
    {
        // A blank request falls back to the configured directory. If both are null, resolved stays
        // null and the caller inlines the result.
        resolved = string.IsNullOrWhiteSpace(requested) ? _allowedSaveDirectory : requested;
        error = null;
        if (resolved is null) return true;
        if (_allowedSaveDirectory is null)
        {
            if (_allowAnySaveDirectory) return true;
            error = ErrorPayloads.General(tool, "save_dir is not permitted for this instance.", "Ask the operator to configure GREYHOUND_MCP_DOWNLOAD_DIR.");
            return false;
        }
        // The trailing separator stops sibling prefixes from matching. For example, /data/dl/
        // accepts /data/dl/sub/ but rejects /data/dl2/.
        var root = Path.GetFullPath(_allowedSaveDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var target = Path.GetFullPath(resolved).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        // The comparison ignores case, so on a case-sensitive file system /Data/DL/x passes
        // against the root /data/dl.
        if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase) && !string.Equals(target, root, StringComparison.OrdinalIgnoreCase))
        {
            error = ErrorPayloads.General(tool, "save_dir must remain inside the configured download directory.", "Choose a directory below the operator-configured download root.");
            return false;
        }
        return true;
    }
}
