/*
 * Declares four download operations, each giving a GreyhoundDownload asynchronously with optional
 * cancellation.
 */
namespace Greyhound.Mcp.Client;

/// <summary>
/// Narrow Client capability consumed by attachment download tools
/// (download_attachment/get_letter_pdf/get_email_eml/get_attachment_thumbnail).
/// </summary>
public interface IGreyhoundDownloads
{
    /// <summary>
    /// Keyed by attachment id, while the other three take an item id.
    /// </summary>
    Task<GreyhoundDownload> AttachmentAsync(long attachmentId, CancellationToken cancellationToken = default);
    Task<GreyhoundDownload> LetterDocumentAsync(long itemId, CancellationToken cancellationToken = default);
    Task<GreyhoundDownload> EmailEmlAsync(long itemId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Size is nullable, so callers may leave it unset.
    /// </summary>
    Task<GreyhoundDownload> AttachmentThumbnailAsync(long itemId, int? size, CancellationToken cancellationToken = default);
}
