using System.Text.Json.Serialization;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Paginierte Suchantwort.
/// </summary>
/// <param name="ServerSearchLimitReached">
/// True when the server's search limit cut the result set. Internal hint, never on the wire.
/// </param>
/// <param name="PostFilter">Post-filter diagnostics for this page; omitted from the wire when null.</param>
public sealed record ItemPage(
    [property: JsonPropertyName("items")]
    IReadOnlyList<ItemSummary> Items,
    [property: JsonIgnore]
    int? Total,
    [property: JsonPropertyName("truncated")]
    bool Truncated,
    [property: JsonIgnore]
    string CountSemantics,
    [property: JsonPropertyName("count")]
    int Count = 0,
    [property: JsonPropertyName("search_deeplink")]
    string SearchDeeplink = null,
    [property: JsonPropertyName("subgroups_hint")]
    IReadOnlyDictionary<string, object> SubgroupsHint = null,
    [property: JsonIgnore]
    bool ServerSearchLimitReached = false,
    [property: JsonPropertyName("post_filter")]
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    PostFilterInfo PostFilter = null
);

/// <summary>
/// Diagnostics of the post-filter applied to a page.
/// </summary>
/// <param name="Applied">Treatments applied to this page.</param>
/// <param name="ScannedItems">Number of items checked on this page.</param>
/// <param name="ScanLimitReached">The scan stopped at its limit.</param>
/// <param name="Note">Free-text note.</param>
public sealed record PostFilterInfo(
    [property: JsonPropertyName("applied")]
    IReadOnlyList<string> Applied,

    [property: JsonPropertyName("scanned_items")]
    int ScannedItems,

    [property: JsonPropertyName("scan_limit_reached")]
    bool ScanLimitReached,

    [property: JsonPropertyName("note")]
    string Note);
