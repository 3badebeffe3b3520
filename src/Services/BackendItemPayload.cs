using System.Globalization;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Greyhound.Mcp.Enrichment;
using Greyhound.Mcp.GreyhoundLib.Items;
using Greyhound.Mcp.Server;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Translates the friendly MCP authoring arguments into the SimpleRPC/JSON shape that Greyhound's backend
/// <c>IItemWriteFacade</c> endpoints expect.
/// </summary>
/// <remarks>
/// User-field arguments are translated by catalog label to the numeric <c>RpcUserFieldItem.FieldRef</c>.
/// </remarks>
public static class BackendItemPayload
{
  /// <summary>
  /// Greyhound's Qt text editor is initialized with an HTML document and stores item bodies as HTML fragments.
  /// </summary>
  private const string EditorHtmlPrefix =
    "<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><meta charset=\"utf-8\" /><style>";

  private const string EditorHtmlStyles =
    ":focus { outline: none; } body, html { height: 100%; width: 100%; margin: 0; box-sizing: border-box; font-size: 10pt; font-family: Tahoma, Arial, Geneva, sans-serif; } body { padding: 20px; } p, li { margin: 0 0 10pt 0; padding: 0px; }</style></head>";

  private const string EditorHtmlBodyPrefix = "<body style=\"white-space: pre-line; color: black;\">";
  private const string EditorHtmlSuffix = "</body></html>";

  /// <summary>SimpleRPC flag that marks an item body as the HTML editor format instead of plain text.</summary>
  public const long UseHtmlFlag = 8192;

  /// <summary>
  /// Resolves MCP user-field arguments into SimpleRPC <c>RpcUserFieldItem[]</c> entries.
  /// </summary>
  public static RpcUserFieldItem[] ResolveUserFields(
    IReadOnlyDictionary<string, string> fields,
    ReferenceCatalogAccessor catalog)
  {
    return fields
      .Select(field => new RpcUserFieldItem
      {
        FieldRef = ServiceExecutionRules.ResolveCatalogReference("user_field", field.Key, catalog),
        Value = field.Value
      })
      .ToArray();
  }

  /// <summary>
  /// Applies requested user-field labels over the item's current field array without disturbing unrelated fields.
  /// </summary>
  public static JsonArray MergeUserFields(
    object? existing,
    IReadOnlyDictionary<string, string> fields,
    ReferenceCatalogAccessor catalog)
  {
    // Anything that does not serialize to a JSON array, null included, starts as an empty array.
    // Entries for other fields stay untouched and in their order.
    var result = JsonSerializer.SerializeToNode(existing) as JsonArray ?? [];
    foreach (var requested in ResolveUserFields(fields, catalog))
    {
      var fieldId = Convert.ToInt64(requested.FieldRef, CultureInfo.InvariantCulture);
      // Only the first entry whose numeric FieldRef matches is updated. A label that is new to the
      // item is appended at the end.
      var current = result.OfType<JsonObject>().FirstOrDefault(value => value["FieldRef"]?.GetValue<long>() == fieldId);
      if (current is null)
      {
        result.Add(new JsonObject { ["FieldRef"] = fieldId, ["Value"] = requested.Value });
      }
      else
      {
        current["Value"] = requested.Value;
      }
    }

    return result;
  }

  /// <summary>
  /// Wraps a list of bare address labels as the <c>List&lt;RpcAddress&gt;</c> shape SimpleRPC expects.
  /// </summary>
  /// <remarks>
  /// Each entry becomes <c>{ "Text": ... }</c> with no other field. This is the same shape <see cref="ToAddress"/>
  /// produces for a single address, applied to a whole list.
  /// </remarks>
  public static object[]? ToAddressList(IReadOnlyList<string>? addresses)
  {
    // Null stays null, while an empty list gives an empty array. Blank labels are kept, unlike in
    // ToAddress.
    if (addresses is null)
    {
      return null;
    }

    return addresses.Select(address => (object)new Dictionary<string, object?>
    {
      ["Text"] = address
    }).ToArray();
  }

  /// <summary>
  /// Wraps a bare address label as the <c>RpcAddress</c> shape SimpleRPC expects, setting only <c>Text</c>.
  /// Returns <c>null</c> for a blank label.
  /// </summary>
  public static Dictionary<string, object?>? ToAddress(string? address)
  {
    if (string.IsNullOrWhiteSpace(address))
    {
      return null;
    }

    return new Dictionary<string, object?>
    {
      ["Text"] = address
    };
  }

  /// <summary>
  /// The <c>RpcOpenItemViewResult</c> property key whose <c>ViewData</c>/<c>EditorData</c> holds the body
  /// for an item of a given kind. Keyed by the backend item-kind index (<c>Email</c> = 0 … <c>Contact</c> = 8).
  /// </summary>
  public static string? BodyPropertyForKind(int kind) => kind switch
  {
    0 => "Email",
    1 => "Fax",
    2 => "Letter",
    3 => "Message",
    4 => "Call",
    5 => "Appointment",
    6 => "Task",
    7 => "Note",
    8 => "Contact",
    _ => null
  };

  /// <summary>
  /// Converts an optional template argument to the JSON value SimpleRPC accepts for the typed template parameters.
  /// </summary>
  /// <remarks>
  /// Greyhound has no "none" <c>TemplateRef</c>; its editor stores <c>0</c> when no template is used, so "none" maps
  /// to <c>0</c>. Numeric text becomes a number; anything else is passed through unchanged.
  /// </remarks>
  public static object? NormalizeTemplate(object? template)
  {
    // A JSON string is unwrapped. Other values, numeric JsonElements included, use ToString, so 42
    // becomes "42" and then 42L.
    var value = template is JsonElement element && element.ValueKind == JsonValueKind.String
      ? element.GetString()
      : template?.ToString();
    if (string.IsNullOrWhiteSpace(value))
    {
      // Blank or null input is returned as given, not mapped to 0.
      return template;
    }

    if (value.Trim().Equals("none", StringComparison.OrdinalIgnoreCase))
    {
      return 0L;
    }

    // NumberStyles.Integer allows surrounding spaces and a sign, so " 17 " gives 17L, while "17.5"
    // or a label is returned unchanged.
    return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var numeric) ? numeric : template;
  }

  /// <summary>
  /// Formats authored text exactly as Greyhound's Qt editor receives an item body.
  /// </summary>
  public static string BuildEditorHtml(string content) =>
    $"{EditorHtmlPrefix}{EditorHtmlStyles}{EditorHtmlBodyPrefix}{content}{EditorHtmlSuffix}";

  /// <summary>
  /// Appends <paramref name="signatureHtml"/> after a body unless such content is already present.
  /// </summary>
  public static string AppendSignature(string bodyHtml, string signatureHtml)
  {
    if (string.IsNullOrEmpty(signatureHtml))
    {
      return bodyHtml;
    }

    // An empty body takes the signature alone, without a leading <br>.
    if (string.IsNullOrEmpty(bodyHtml))
    {
      return signatureHtml;
    }

    // The ordinal Contains check makes the call repeatable: appending the same signature twice
    // leaves one copy.
    return bodyHtml.Contains(signatureHtml, StringComparison.Ordinal)
      ? bodyHtml
      : $"{bodyHtml}<br>{signatureHtml}";
  }

  /// <summary>
  /// Returns the fragment the Qt editor stores for its document: the contents of the body element.
  /// </summary>
  /// <remarks>
  /// Without a body element, the head, doctype and html tags are removed and the rest is returned.
  /// </remarks>
  public static string BodyFragment(string html)
  {
    // Non-greedy and Singleline, so this takes the text up to the first </body>, across line
    // breaks.
    var body = Regex.Match(html, "<body[^>]*>(.*?)</body>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    if (body.Success)
    {
      return body.Groups[1].Value.Trim();
    }

    var withoutDocument = Regex.Replace(
      html,
      "<head[^>]*>.*?</head>|<!doctype[^>]*>|</?html[^>]*>",
      string.Empty,
      RegexOptions.IgnoreCase | RegexOptions.Singleline);
    return withoutDocument.Trim();
  }

  /// <summary>
  /// Encodes plain text as HTML with each line break as <c>&lt;br&gt;</c>, so that line breaks stay visible when the
  /// body is rendered as HTML.
  /// </summary>
  public static string PlainTextToHtml(string text)
  {
    // Encoding comes first so the inserted <br> tags are not escaped.
    var encoded = WebUtility.HtmlEncode(text);
    // \r\n is replaced before a lone \r or \n, so "a\r\nb" gives "a<br>b" rather than two breaks.
    return encoded
      .Replace("\r\n", "<br>", StringComparison.Ordinal)
      .Replace("\r", "<br>", StringComparison.Ordinal)
      .Replace("\n", "<br>", StringComparison.Ordinal);
  }

  /// <summary>
  /// True when the detailed item's body payload carries any non-whitespace text, either in its own <c>ViewData</c>
  /// or in the <c>ViewData</c>/<c>EditorData</c> of one of its properties.
  /// </summary>
  public static bool HasBody(IReadOnlyDictionary<string, object?> item)
  {
    // Top-level ViewData counts as plain text, so any non-whitespace character counts as a body.
    if (HasText(item.GetValueOrDefault("ViewData"), isHtml: false))
    {
      return true;
    }

    // Properties in any other shape count as no body.
    if (item.GetValueOrDefault("Properties") is not IReadOnlyDictionary<string, object?> properties)
    {
      return false;
    }

    foreach (var property in properties.Values)
    {
      if (property is not IReadOnlyDictionary<string, object?> value)
      {
        continue;
      }

      // EditorData is checked as HTML, so an editor shell holding only head and styles does not
      // count.
      if (HasText(value.GetValueOrDefault("ViewData"), isHtml: false) ||
          HasText(value.GetValueOrDefault("EditorData"), isHtml: true))
      {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// True when an HTML document or fragment carries visible text. Metadata/CSS-only shells do not count.
  /// </summary>
  public static bool HasVisibleBodyText(string? html)
  {
    if (string.IsNullOrWhiteSpace(html))
    {
      return false;
    }

    // When a body element exists, only its contents are checked.
    var body = Regex.Match(html, "<body[^>]*>(.*?)</body>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    return HasText(body.Success ? body.Groups[1].Value : html, isHtml: true);
  }

  private static bool HasText(object? value, bool isHtml)
  {
    var text = value?.ToString();
    if (string.IsNullOrWhiteSpace(text))
    {
      return false;
    }

    if (!isHtml)
    {
      return true;
    }

    // Style and head content is not message content.
    var visibleCandidate = Regex.Replace(
      text,
      "<(style|head)[^>]*>.*?</\\1>",
      " ",
      RegexOptions.IgnoreCase | RegexOptions.Singleline);
    return StripHtml(visibleCandidate).Length > 0;
  }

  /// <summary>
  /// Converts HTML to readable text: strips tags, decodes entities, and collapses whitespace.
  /// </summary>
  public static string StripHtml(string html)
  {
    // Tags become spaces, so "a<br>b" reads "a b". Decoding after stripping keeps an encoded
    // "&lt;b&gt;" as literal text.
    var noTags = Regex.Replace(html, "<[^>]+>", " ");
    var decoded = WebUtility.HtmlDecode(noTags);
    // A null separator splits on any Unicode whitespace, so "<p>&nbsp;</p>" collapses to an empty
    // string and has no visible text.
    return string.Join(' ', decoded.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
  }
}
