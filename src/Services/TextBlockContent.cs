/*
 * Carries the optional text-content arguments of the create and update tools and turns the
 * supplied ones into backend field changes.
 */
namespace Greyhound.Mcp.Services;

public sealed record TextBlockContent(
    string? Subject = null,
    string? Content = null,
    string? KeyWords = null,
    string? ShortCut = null,
    string? AutoText = null)
{
    public bool IsEmpty =>
        Subject is null &&
        Content is null &&
        KeyWords is null &&
        ShortCut is null &&
        AutoText is null;

    /// <summary>
    /// Only non-null properties become keys, so an empty string is still written. Content alone is
    /// split by ContentParts into both HtmlData and TextData.
    /// </summary>
    public Dictionary<string, object?> ToChanges()
    {
        var changes = new Dictionary<string, object?>(StringComparer.Ordinal);

        if (Subject is not null)
            changes["Subject"] = Subject;
        if (Content is not null)
        {
            ContentParts parts = ContentParts.From(Content);
            changes["HtmlData"] = parts.Html;
            changes["TextData"] = parts.Text;
        }
        if (KeyWords is not null)
            changes["KeyWords"] = KeyWords;
        if (ShortCut is not null)
            changes["ShortCut"] = ShortCut;
        if (AutoText is not null)
            changes["AutoText"] = AutoText;

        return changes;
    }
}
