namespace Greyhound.Mcp.Services;

/// <summary>
/// Client-side filter criteria the backend search cannot push down: recipient count
/// and attachment MIME type. Built once per request from the tool arguments; a
/// filter with nothing set (<see cref="From"/> returning null) skips the body
/// projection request entirely.
/// </summary>
internal sealed class ItemPostFilter
{
    private readonly int? recipientsMin;
    private readonly int? recipientsMax;
    private readonly string[] contentTypes;

    private ItemPostFilter(int? recipientsMin, int? recipientsMax, string[] contentTypes)
    {
        this.recipientsMin = recipientsMin;
        this.recipientsMax = recipientsMax;
        this.contentTypes = contentTypes;
    }

    /// <summary>True when content-type patterns were given, so callers know
    /// attachment metadata must be loaded for every candidate row.</summary>
    public bool FiltersAttachments => this.contentTypes.Length > 0;

    /// <summary>The adapter-side filters this run applies (for display).</summary>
    public IReadOnlyList<string> Applied
    {
        get
        {
            var applied = new List<string>();
            if (this.recipientsMin is not null || this.recipientsMax is not null)
            {
                applied.Add("recipients_count");
            }

            if (this.FiltersAttachments)
            {
                applied.Add("attachment_content_types");
            }

            return applied;
        }
    }

    /// <summary>Builds the filter, or returns null when nothing is set so the
    /// common no-filter search path stays a single request.</summary>
    public static ItemPostFilter? From(ItemFilter filter)
    {
        if (filter.RecipientsCountMin is < 0)
        {
            throw new ArgumentException("recipients_count_min must be 0 or greater.");
        }

        if (filter.RecipientsCountMax is < 0)
        {
            throw new ArgumentException("recipients_count_max must be 0 or greater.");
        }

        // A lifted comparison is false when either bound is null, so the order check runs only
        // when both are given. Equal bounds are allowed and select exactly that count.
        if (filter.RecipientsCountMin > filter.RecipientsCountMax)
        {
            throw new ArgumentException(
                "recipients_count_min must not be greater than recipients_count_max.");
        }

        // A null list counts as empty, blanks are dropped and duplicates are removed ignoring
        // case, so [" PDF", "pdf", ""] becomes ["PDF"].
        var contentTypes = (filter.AttachmentContentTypes ?? [])
            .Select(type => type.Trim())
            .Where(type => type.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        return filter.RecipientsCountMin is null
            && filter.RecipientsCountMax is null
            && contentTypes.Length == 0
            ? null
            : new ItemPostFilter(
                filter.RecipientsCountMin,
                filter.RecipientsCountMax,
                contentTypes);
    }

    public bool MatchesRecipients(ItemSummary item)
    {
        // A missing count is read as 0, so any minimum of 1 or more rejects items whose count is
        // unknown.
        int count = item.RecipientsCount ?? 0;
        return (this.recipientsMin is null || count >= this.recipientsMin)
            && (this.recipientsMax is null || count <= this.recipientsMax);
    }

    /// <summary>Whether any of an item's attachments (possibly none) matches a
    /// content-type pattern.</summary>
    public bool MatchesAttachments(IEnumerable<(string Name, string ContentType)> attachments)
    {
        if (!this.FiltersAttachments)
        {
            return true;
        }

        // Any over no attachments is false, so once patterns are set an item without attachments
        // never matches.
        return attachments.Any(attachment =>
            this.contentTypes.Any(pattern => Matches(pattern, attachment.Name, attachment.ContentType)));
    }

    /// <summary>
    /// Matches one content-type pattern against an attachment, accepting either
    /// a MIME pattern (<c>image/*</c>, exact <c>audio/webm</c>) or a file
    /// extension (<c>.pdf</c>, <c>pdf</c>). Parameters after <c>;</c> in the
    /// stored content_type value are ignored. The backend reports every DIF-format
    /// pixmap body part as <c>image/x-dif</c> (the screenshot-editor format),
    /// regardless of the embedded file's true type; such parts are excluded.
    /// </summary>
    internal static bool Matches(string pattern, string name, string contentType)
    {
        // Parameters are cut before comparing, so "text/plain; charset=utf-8" yields "text/plain".
        // A null type yields an empty string, which can still match by file name.
        string mime = (contentType ?? string.Empty).Split(';')[0].Trim();
        if (string.Equals(mime, "image/x-dif", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (pattern.Contains('/', StringComparison.Ordinal))
        {
            // MIME pattern: exact type/subtype, or top-level/* prefix match.
            return pattern.EndsWith("/*", StringComparison.Ordinal)
                ? mime.StartsWith(pattern[..^1], StringComparison.OrdinalIgnoreCase)
                : string.Equals(mime, pattern, StringComparison.OrdinalIgnoreCase);
        }

        // Extension pattern: match the MIME subtype, or the file name tail.
        pattern = pattern.TrimStart('.');
        // The subtype is everything after the first slash, so "pdf" matches "application/pdf" even
        // when the file name has no extension.
        string subtype = mime.Contains('/', StringComparison.Ordinal)
            ? mime[(mime.IndexOf('/', StringComparison.Ordinal) + 1)..]
            : mime;

        return string.Equals(subtype, pattern, StringComparison.OrdinalIgnoreCase)
            || (name ?? string.Empty).EndsWith("." + pattern.TrimStart('.'), StringComparison.OrdinalIgnoreCase);
    }
}
