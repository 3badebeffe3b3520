namespace Greyhound.Mcp.Enrichment;

// Deep-link grammar of the web app — the app is a hash-router, so a
// share link is the base URL + "#list/OpenItem/<querystring payload>".
public sealed class DeepLinkBuilder {
  private readonly string _baseUrl;
  private readonly bool _internal;
  public DeepLinkBuilder(string publicUrl, bool internalMode = false) {
    _baseUrl = publicUrl;
    _internal = internalMode;
  }
  public string Item(long itemId, string kind, int state, string? subject = null) {
    // Values are escaped so an ampersand or hash inside a subject cannot split the payload; a null
    // subject still emits an empty Subject parameter.
    var payload =
      $"ItemID={itemId}&Kind={Uri.EscapeDataString(kind)}&State={state}&Subject={Uri.EscapeDataString(subject ?? "")}";
    return BuildBaseUrl() + "#list/OpenItem/" + payload;
  }
  public string Attachment(long attachmentId, long itemId, string? name = null) {
    var payload =
      $"AttachmentID={attachmentId}&ItemID={itemId}&Name={Uri.EscapeDataString(name ?? "")}";
    return BuildBaseUrl() + "#list/OpenAttachment/" + payload;
  }
  public string Search(string query) =>
    BuildBaseUrl() + "#list/Search/SearchFor[0]=" + Uri.EscapeDataString(query);
  public string Thread(string number) => Search(number);
  private string BuildBaseUrl() {
    // Any trailing slashes collapse to one, so the query flag lands before the hash.
    var baseUrl = _baseUrl.TrimEnd('/') + "/";
    // Internal mode appends the `?demo` flag to the base URL.
    return _internal ? baseUrl + "?demo" : baseUrl;
  }
}
