/*
 * Turns each download kind into a fixed relative path containing the given id. Every path is
 * fetched through the shared transport's DownloadAsync, which returns the result as a
 * GreyhoundDownload.
 */
namespace Greyhound.Mcp.Client;

public sealed class GreyhoundDownloads : IGreyhoundDownloads {
    /// <summary>
    /// This is the same transport the RPC wrappers use, so downloads carry the same host and
    /// credentials.
    /// </summary>
    private GreyhoundHttpClient downloadTransport;
    public GreyhoundDownloads(GreyhoundHttpClient transport) {
        downloadTransport = transport;
    }
    public Task<GreyhoundDownload> AttachmentAsync(long attachmentId, CancellationToken cancellationToken = default) {
        return downloadTransport.DownloadAsync($"/json/ItemsAttachment/{attachmentId}", cancellationToken);
    }
    public Task<GreyhoundDownload> LetterDocumentAsync(long itemId, CancellationToken cancellationToken = default) {
        // Requests a PDF rendering in true colour, with the format and colour chosen through the
        // query string rather than the path.
        return downloadTransport.DownloadAsync($"rest/v1/download/ItemsRender?id={itemId}&format=pdf&color=truecolor", cancellationToken);
    }
    public Task<GreyhoundDownload> EmailEmlAsync(long itemId, CancellationToken cancellationToken = default) {
        return downloadTransport.DownloadAsync($"/json/ItemsOriginalEml/{itemId}", cancellationToken);
    }
    public Task<GreyhoundDownload> AttachmentThumbnailAsync(long itemId, int? size, CancellationToken cancellationToken = default) {
        return downloadTransport.DownloadAsync($"/json/ItemsThumbnail/{itemId}", cancellationToken);
    }
}
