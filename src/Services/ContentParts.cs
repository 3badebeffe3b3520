using System.Net;
using System.Text.RegularExpressions;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Converts the content of an article between its two representations.
///
/// The host stores every text twice — <c>HtmlData</c> and <c>TextData</c> — but only writes one of
/// them; the other stays empty until the Admin-UI regenerates it, so an API client sees an empty
/// column right after saving. This converter fills the other representation on write.
///
/// The two directions are deliberately not symmetric. HTML to text drops the markup and keeps the
/// text that is actually rendered: line breaks, list items, entities, while invisible regions
/// (<c>head</c>, <c>style</c>, <c>script</c>, comments) are removed outright rather than left as
/// raw source. Text to HTML merely wraps the lines, because a plain-text client writes plain
/// text and still expects it to render as written.
/// </summary>
public sealed partial record ContentParts(string? Html, string? Text)
{
    /// <summary>
    /// Splits an incoming body into its two stored representations. Content is taken as HTML when
    /// it visibly contains markup, otherwise as text; the missing half is derived.
    /// </summary>
    public static ContentParts From(string content) => IsHtml(content)
        ? new ContentParts(Html: content, Text: ToText(content))
        : new ContentParts(Html: ToHtml(content), Text: LineBreak().Replace(content, "\r\n"));

    /// <summary>
    /// Whether <paramref name="content"/> contains markup that a renderer would act on.
    /// The list is explicit so that literal angle brackets ("a &lt; b", "Name &lt;user@host&gt;")
    /// stay text instead of being escaped away when the other representation is derived.
    /// </summary>
    public static bool IsHtml(string content) => HtmlMarkup().IsMatch(content);

    /// <summary>
    /// The body a stored entry represents: the HTML representation when the host has one, otherwise
    /// the text one. <paramref name="prefix"/> is <c>Mail</c>, <c>Task</c> or <c>Appointment</c>,
    /// depending on the <c>*_get_int</c> procedure that returned the entry.
    /// </summary>
    public static string Stored(IReadOnlyDictionary<string, object?> entry, string prefix) =>
        MasterDataPayload.Text(entry, prefix + "HtmlData") is { Length: > 0 } html
            ? html
            : MasterDataPayload.Text(entry, prefix + "TextData") ?? string.Empty;

    /// <summary>
    /// Renders an HTML body as readable text. Invisible regions go first, line breaks become
    /// newlines and list items dashes, the remaining tags are dropped, and entities such as
    /// <c>&amp;nbsp;</c> are decoded after the tag pass so a literal angle bracket survives.
    /// </summary>
    public static string ToText(string html)
    {
        // Invisible regions must go first. The tag pass would otherwise strip only their tags and
        // leave script or style source as text.
        var visible = InvisibleMarkup().Replace(html, string.Empty);
        // Source line breaks do not render, so all whitespace collapses to a space. Newlines then
        // come only from the markup below.
        var oneLine = Whitespace().Replace(visible, " ");
        // An opening <li> becomes a dash, and its closing </li> supplies the newline.
        // "<ul><li>A</li><li>B</li></ul>" ends as "- A\r\n- B".
        var dashed = ListItem().Replace(oneLine, "- ");
        var breaks = LineEnd().Replace(dashed, "\n");
        // Tags are stripped before decoding, so "&lt;b&gt;" survives as a literal "<b>" instead of
        // being removed as a tag.
        var tagless = Tag().Replace(breaks, string.Empty);
        // Whitespace does not match U+00A0, so decoded &nbsp; becomes a plain space here.
        // Otherwise the per-line collapse and trim would miss it.
        var decoded = WebUtility.HtmlDecode(tagless).Replace('\u00A0', ' ');
        var lines = decoded.Split('\n')
            .Select(line => Whitespace().Replace(line, " ").Trim());
        // Runs of three or more newlines shrink to one blank line.
        var collapsed = BlankLines().Replace(string.Join("\n", lines), "\n\n");
        // Leading and trailing newlines are dropped, and the stored text uses CRLF.
        return collapsed.Trim('\n').Replace("\n", "\r\n", StringComparison.Ordinal);
    }

    /// <summary>
    /// Escapes and wraps a plain-text body as HTML, one <c>&lt;br&gt;</c> per line.
    /// </summary>
    public static string ToHtml(string text)
    {
        // The ampersand must be escaped first. Otherwise the "&" of "&lt;" would turn into
        // "&amp;lt;".
        var escaped = text
            .Replace("&", "&amp;", StringComparison.Ordinal)
            .Replace("<", "&lt;", StringComparison.Ordinal)
            .Replace(">", "&gt;", StringComparison.Ordinal);
        // CRLF becomes LF before splitting, so "a\r\nb" gives one <br>, not two. A lone CR still
        // splits.
        var normalized = escaped.Replace("\r\n", "\n", StringComparison.Ordinal);
        return string.Join("<br>", normalized.Split('\n', '\r'));
    }

    /// <summary>
    /// Visible markup, not merely an angle bracket. <c>&lt;user@host&gt;</c> matched as a bare
    /// <c>[^&lt;&gt;]+&gt;</c> would make every address read as HTML.
    /// </summary>
    [GeneratedRegex(
        @"<!DOCTYPE|<\s*/?\s*(html|head|body|style|p|br|div|span|b|strong|i|em|u|a|ul|ol|li|table|thead|tbody|tr|td|th|h[1-6]|img|font|hr|blockquote|pre|center|sub|sup|small)\b[^>]*>",
        RegexOptions.IgnoreCase)]
    private static partial Regex HtmlMarkup();

    /// <summary>Regions a renderer hides completely — their text must not leak into the text body.</summary>
    [GeneratedRegex(
        @"<(head|style|script)\b[^>]*>.*?</\1\s*>|<!--.*?-->",
        RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex InvisibleMarkup();

    [GeneratedRegex(@"<li\b[^>]*>", RegexOptions.IgnoreCase)]
    private static partial Regex ListItem();

    [GeneratedRegex(@"<br\s*/?>|</(p|div|li|tr|h[1-6]|table|blockquote|pre)\s*>", RegexOptions.IgnoreCase)]
    private static partial Regex LineEnd();

    [GeneratedRegex(@"<[^>]+>")]
    private static partial Regex Tag();

    [GeneratedRegex(@"[ \t\r\n\f]+")]
    private static partial Regex Whitespace();

    [GeneratedRegex(@"\n{3,}")]
    private static partial Regex BlankLines();

    /// <summary>
    /// In From, any line ending of a plain-text body becomes CRLF.
    /// </summary>
    [GeneratedRegex(@"\r\n|\r|\n")]
    private static partial Regex LineBreak();
}
