namespace Greyhound.Mcp.Services;

/// <summary>
/// Controls which large text blocks are included in read-detail responses.
/// Defaults keep responses compact for agent consumption.
/// </summary>
/// <param name="IncludeFullBody">Include the full plain-text body (up to the body size cap).</param>
/// <param name="IncludeHtml">Include the expanded HTML body.</param>
/// <param name="IncludeRemarks">Include remarks text (RTF-to-text conversion).</param>
/// <param name="IncludeUserFields">Include per-item user fields (UDFs).</param>
/// <param name="IncludeKindSpecific">
/// Include appointment/meeting-specific fields: recurrence rule/type,
/// response status, organizer, and required/optional/resource attendees.
/// </param>
/// <param name="IncludeRawHeader">Include the raw internet headers for messages.</param>
/// <param name="IncludeAllRecipients">
/// Return every recipient instead of capping at <c>RecipientsTruncatedAt</c>.
/// </param>
/// <param name="IncludeBodySnippet">
/// Include the compact <c>BodySnippet</c> field. Defaults <c>true</c>.
/// </param>
/// <param name="Limit">
/// Maximum number of records retrieved in the response.
/// </param>
/// <param name="IncludeSource">
/// Include the raw source content in the response.
/// </param>
public sealed record ReadDetailOptions(
    bool IncludeFullBody = false,
    bool IncludeHtml = false,
    bool IncludeRemarks = true,
    bool IncludeUserFields = false,
    bool IncludeKindSpecific = false,
    bool IncludeRawHeader = false,
    bool IncludeAllRecipients = false,
    bool IncludeBodySnippet = true,
    int Limit = 50,
    bool IncludeSource = false);
