/*
 * Service contract for fetching attachments, letter documents, EML files and thumbnails, each
 * returning an untyped object.
 */
namespace Greyhound.Mcp.Services;

/// <summary>
/// Attachment/letter/EML download contract.
/// </summary>
public interface IAttachmentService
{
    Task<object> DownloadAttachmentAsync(long attachmentId, string saveDirectory, CancellationToken cancellationToken = default);
    Task<object> GetLetterDocumentAsync(long itemId, string saveDirectory, CancellationToken cancellationToken = default);
    Task<object> GetEmailEmlAsync(long itemId, string saveDirectory, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the other three, it takes no save directory, only an optional size.
    /// </summary>
    Task<object> GetAttachmentThumbnailAsync(long itemId, int? size, CancellationToken cancellationToken = default);
}
