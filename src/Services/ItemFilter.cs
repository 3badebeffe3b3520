namespace Greyhound.Mcp.Services;

/// <summary>
/// Declarative filter for an item search. All predicates are AND-ed.
/// All string lists are optional — an empty or null list means "no
/// constraint on that axis" (not "match nothing"). The exception is
/// <see cref="MustHaveFlags"/> / <see cref="MustNotHaveFlags"/>, which
/// are bitmask-precise and have no self-evident "empty" interpretation.
/// </summary>
/// <remarks>
/// <para>
/// The <b>Include*</b> flags add decode cost in proportion to record
/// count. <see cref="IncludeBodySnippet"/> costs ~120 chars per item;
/// <see cref="IncludeFullBody"/> ships the body inline (expensive on a
/// large search — leave it off).
/// </para>
/// <para>
/// <see cref="IncludeRawHeader"/> is the right tool when an agent needs
/// to grep email content that isn't in the indexed fields:
/// Internet-Message-Id, MIME-Version, Content-Type, X-* custom headers,
/// Resent-* chains, etc. Off by default.
/// </para>
/// </remarks>
public sealed record ItemFilter(
    IReadOnlyList<long>? Ids = null,
    IReadOnlyList<string>? Kinds = null,
    IReadOnlyList<string>? States = null,
    IReadOnlyList<string>? Users = null,
    IReadOnlyList<string>? Groups = null,
    IReadOnlyList<string>? Topics = null,
    IReadOnlyList<string>? Colors = null,
    IReadOnlyList<string>? Priorities = null,
    /// <summary>Item must carry ALL of these flags.</summary>
    IReadOnlyList<string>? MustHaveFlags = null,
    /// <summary>Item must carry NONE of these flags.</summary>
    IReadOnlyList<string>? MustNotHaveFlags = null,
    /// <summary>Which textual fields Search/body-match should query: Subject, From, To, Body.</summary>
    IReadOnlyList<string>? SearchIn = null,
    DateRange? DateRange = null,
    string? Search = null,
    int? Limit = null,
    /// <summary>When true, populates BodySnippet with up to 120 chars of text body.</summary>
    bool IncludeBodySnippet = true,
    /// <summary>When true, populates FullBody with the entire text body. Expensive.</summary>
    bool IncludeFullBody = false,
    /// <summary>When true, populates HtmlBody with the embedded HTML alternative.</summary>
    bool IncludeHtml = false,
    /// <summary>When true, populates Remarks (NOTE items and some mail bodies).</summary>
    bool IncludeRemarks = true,
    /// <summary>When true, populates UserFields (user-defined custom properties).</summary>
    bool IncludeUserFields = false,
    /// <summary>When true, populates KindSpecific (Correspondence / Time / Expenses / Resource / DataObject sub-records).</summary>
    bool IncludeKindSpecific = false,
    /// <summary>When true, populates RawHeader with the full SMTP transport header. Expensive — use only when the indexed fields don't expose what you need (Message-ID, X-headers, MIME chain).</summary>
    bool IncludeRawHeader = false,
    /// <summary>When true, populates AllRecipients with every recipient row classified by kind. When false, only the derived single-value fields are populated.</summary>
    bool IncludeAllRecipients = false,
    ItemFieldSet Fields = ItemFieldSet.Summary,
    // Negated axes. Items matching any of these are dropped from
    // the result.
    IReadOnlyList<string>? ExcludeUsers = null,
    IReadOnlyList<string>? ExcludeGroups = null,
    IReadOnlyList<string>? ExcludeTopics = null,
    IReadOnlyList<string>? ExcludeColors = null,
    // User-field equality predicates.
    IReadOnlyList<UserFieldFilter>? UserFieldFilters = null,
    // Sort axis.
    ItemOrderField Order = ItemOrderField.StartDate,
    bool OrderDescending = true,
    // Bounds on the recipient count per item.
    int? RecipientsCountMin = null,
    int? RecipientsCountMax = null,
    IReadOnlyList<string>? AttachmentContentTypes = null);
