/*
 * Maps backend item records into flat snake_case dictionaries for callers. NormalizeBackendObject
 * turns raw JSON into nested dictionaries with capitalized keys, and EnrichItem then reads keys
 * such as ID, Kind, Properties and Remarks to build the result. Along the way, numeric codes
 * become names, second-based timestamps become ISO strings, address, attachment, user-field and
 * remark lists are reshaped, and body HTML is flattened to text. Boolean flags decide which
 * optional parts appear. The small readers (Value, Text, TryLong, Enumerate) accept both
 * normalized values and raw JsonElement values, and catalog labels are applied last so they
 * override the plain names.
 */
using System.Globalization;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Greyhound.Mcp.Enrichment;

/// <summary>
/// Lookups use ordinal keys exactly as NormalizeBackendObject leaves them, where only the first
/// letter is changed. A key such as "ID" therefore depends on the backend's own spelling of the
/// rest of the name.
/// </summary>
public static class ReadResponseMapper
{
    /// <summary>
    /// The position of each name is the numeric Kind code it stands for: 0 is email, 3 is message
    /// and 9 is file. EnumValue uses its fallback for codes outside 0 to 9.
    /// </summary>
    private static readonly string[] Kinds =
        ["email", "fax", "letter", "message", "call", "appointment", "task", "note", "contact", "file"];
    /// <summary>
    /// Indexed by the numeric State code, so 0 maps to open and 4 to done. A missing State parses
    /// as 0 and also reads as open.
    /// </summary>
    private static readonly string[] States =
        ["open", "new", "question", "answer", "done", "forward", "draft", "rejected"];
    /// <summary>
    /// Indexed by the numeric Priority code. A missing or unparseable Priority reads as 0 and so
    /// becomes lowest, not the normal fallback. That fallback applies only to negative codes or
    /// codes of 5 and above.
    /// </summary>
    private static readonly string[] Priorities = ["lowest", "low", "normal", "high", "highest"];

    /// <summary>Converts a JSON object returned by the backend to a case-normalized dictionary.</summary>
    public static Dictionary<string, object?> NormalizeBackendObject(JsonElement value) =>
        value.ValueKind == JsonValueKind.Object
            ? value.EnumerateObject().ToDictionary(
                static property => CanonicalKey(property.Name),
                static property => NormalizeValue(property.Value),
                StringComparer.Ordinal)
            : [];

    /// <summary>
    /// Builds the caller-facing map in a fixed order: base fields, then lists, references,
    /// template, remarks and body, then the deeplink, and catalog labels last. The base keys from
    /// the initializer, plus flags and from, are always present even when their values are null.
    /// The other flags only add keys.
    /// </summary>
    public static IReadOnlyDictionary<string, object?> EnrichItem(
        IReadOnlyDictionary<string, object?> item,
        string publicUrl,
        bool internalMode = false,
        bool includeBodySnippet = true,
        bool includeFullBody = false,
        bool includeRemarks = true,
        ReferenceCatalogAccessor? catalog = null,
        bool includeAllRecipients = false,
        bool includeUserFields = false,
        bool includeKindSpecific = false,
        bool includeRawHeader = false,
        bool includeHtml = false,
        bool includeSource = false)
    {
        // Number feeds both number and thread_number, and UserName feeds both user and
        // user_display_name. ApplyCatalogLabels may later replace either user name from the
        // catalog.
        var result = new Dictionary<string, object?>(StringComparer.Ordinal)
        {
            ["id"] = Value(item, "ID"),
            ["number"] = Value(item, "Number"),
            ["thread_number"] = Value(item, "Number"),
            ["kind"] = EnumValue(item, "Kind", Kinds, "email"),
            ["state"] = EnumValue(item, "State", States, "open"),
            ["priority"] = EnumValue(item, "Priority", Priorities, "normal"),
            ["subject"] = Text(item, "Subject"),
            ["group"] = Text(item, "GroupName"),
            ["user"] = Text(item, "UserName"),
            ["user_display_name"] = Text(item, "UserName"),
            ["topic"] = Text(item, "TopicName"),
            ["color"] = Text(item, "ColorName"),
            ["created"] = DateValue(item, "Created"),
            ["modified"] = DateValue(item, "Modified"),
            ["start_date"] = DateValue(item, "StartDate"),
            ["end_date"] = DateValue(item, "EndDate"),
            ["remind"] = DateValue(item, "Remind"),
            ["size"] = Value(item, "Size")
        };
        // Flags are decoded only when their string form parses as a whole number. Anything else
        // yields an empty list rather than null.
        result["flags"] = TryLong(item, "Flags", out var numericFlags) ? ItemFlags.Decode(numericFlags) : Array.Empty<string>();
        result["from"] = Text(item, "From");
        AddAddressList(result, "recipients", item.GetValueOrDefault("Recipients"), includeAllRecipients);
        AddAttachments(result, item.GetValueOrDefault("Attachments"));
        // AddUserFields does nothing unless includeUserFields is true. The catalog supplies field
        // names and data types.
        AddUserFields(result, item.GetValueOrDefault("UserFields"), catalog, includeUserFields);
        // Kind is derived again with the same fallback as above, so the kind-specific block always
        // matches the kind reported in the result.
        AddKindSpecific(result, item.GetValueOrDefault("Properties"), EnumValue(item, "Kind", Kinds, "email"),
            includeKindSpecific, includeRawHeader, includeAllRecipients);
        // References are copied before ApplyCatalogLabels runs, because that step looks up these
        // *_ref keys to find labels.
        AddReference(result, item, "GroupRef", "group_ref");
        AddReference(result, item, "UserRef", "user_ref");
        AddReference(result, item, "TopicRef", "topic_ref");
        AddReference(result, item, "ColorRef", "color_ref");
        AddTemplate(result, item);
        if (includeRemarks)
            result["remarks"] = NormalizeRemarks(item.GetValueOrDefault("Remarks"));

        // A top-level ViewData wins. Only when it is missing or null does ExtractBody search the
        // per-kind property blocks.
        var body = Text(item, "ViewData") ?? ExtractBody(item);
        if (!string.IsNullOrEmpty(body) && (includeBodySnippet || includeFullBody))
        {
            // Tags are stripped before entities are decoded, so encoded text such as "&lt;b&gt;"
            // survives as literal text instead of being removed as a tag.
            var plain = WebUtility.HtmlDecode(Regex.Replace(body, "<[^>]+>", " "));
            // Splitting on whitespace with empty entries removed, then rejoining with single
            // spaces, collapses the runs of spaces, tabs and newlines left by the tag replacement.
            plain = string.Join(' ', plain.Split(default(char[]?), StringSplitOptions.RemoveEmptyEntries));
            var content = new Dictionary<string, object?>();
            // Full text wins over the snippet when both flags are set. A snippet keeps the first
            // 300 characters and appends "...", so a 450-character text becomes 303 characters;
            // text of 300 characters or fewer is kept whole.
            if (includeFullBody)
                content["text"] = plain;
            else
                content["text_snippet"] = plain.Length <= 300 ? plain : plain[..300] + "...";
            // The raw HTML is written only inside the body block. With an empty body, or with both
            // text flags off, no html key appears.
            if (includeHtml)
                content["html"] = body;
            result["body"] = content;
        }
        // source_html comes from the EditorData of the block matching the item's kind. It is null
        // when that block or key is absent.
        if (includeSource)
            result["source_html"] = ExtractEditorData(item, EnumValue(item, "Kind", Kinds, "email"));
        // A deeplink is built only when ID parses as a whole number. It receives the raw numeric
        // State rather than the state name.
        if (TryLong(item, "ID", out var id))
            result["deeplink"] = new DeepLinkBuilder(publicUrl, internalMode).Item(id, (string)result["kind"]!,
                IntValue(item, "State"), Text(item, "Subject"));
        ApplyCatalogLabels(result, catalog);
        return result;
    }

    /// <summary>
    /// Each label is applied only when the catalog and its table exist and the reference's string
    /// form is a key in that table; otherwise the name taken from the item stays. Both user fields
    /// come from user_ref: the display name from Users and the login from UserLogins.
    /// </summary>
    private static void ApplyCatalogLabels(
        Dictionary<string, object?> result,
        ReferenceCatalogAccessor? catalog)
    {
        ApplyLabel(result, "group_ref", "group", catalog?.Groups);
        ApplyLabel(result, "user_ref", "user_display_name", catalog?.Users);
        ApplyLabel(result, "user_ref", "user", catalog?.UserLogins);
        ApplyLabel(result, "topic_ref", "topic", catalog?.Topics);
        ApplyLabel(result, "color_ref", "color", catalog?.Colors);
        // A missing or blank login falls back to the display name, which may itself be null. When
        // called from EnrichItem, user_display_name is always set, so TryGetValue succeeds.
        if (!result.TryGetValue("user", out var login) || string.IsNullOrWhiteSpace(login?.ToString()))
            result["user"] = result.TryGetValue("user_display_name", out var displayName) ? displayName : null;
    }

    private static void AddTemplate(Dictionary<string, object?> result, IReadOnlyDictionary<string, object?> item)
    {
        // Template data appears only for a positive TemplateRef. Zero, negative or unparseable
        // values add neither key.
        if (!TryLong(item, "TemplateRef", out var templateId) || templateId <= 0)
            return;
        result["template_id"] = templateId;
        // An empty TemplateName is reported as null rather than as an empty string.
        result["template"] = string.IsNullOrEmpty(Text(item, "TemplateName")) ? null : Text(item, "TemplateName");
    }

    private static void AddReference(
        Dictionary<string, object?> result,
        IReadOnlyDictionary<string, object?> item,
        string sourceKey,
        string resultKey)
    {
        // Only keys present in the item are copied. The value is stored as is, not unwrapped, and
        // its string form is what ApplyLabel matches against catalog keys.
        if (item.TryGetValue(sourceKey, out var value))
            result[resultKey] = value;
    }

    /// <summary>
    /// Finds the property block whose name equals the kind, ignoring case: email matches Email,
    /// while file maps to the plural Files. Returns null when Properties, the block or EditorData
    /// is missing.
    /// </summary>
    private static string? ExtractEditorData(IReadOnlyDictionary<string, object?> item, string kind)
    {
        if (item.GetValueOrDefault("Properties") is not IReadOnlyDictionary<string, object?> properties)
            return null;
        var specific = properties.FirstOrDefault(entry => string.Equals(entry.Key, kind == "file" ? "Files" : kind, StringComparison.OrdinalIgnoreCase))
            .Value as IReadOnlyDictionary<string, object?>;
        return specific?.GetValueOrDefault("EditorData")?.ToString();
    }

    /// <summary>
    /// Searches the kind blocks in the listed order and returns the first body found, preferring
    /// ViewData over EditorData within a block. A block holding either key ends the search even if
    /// the value is null, so later blocks are not tried. Contact is not in the list and never
    /// supplies a body.
    /// </summary>
    private static string? ExtractBody(IReadOnlyDictionary<string, object?> item)
    {
        if (!item.TryGetValue("Properties", out var properties) || properties is not IReadOnlyDictionary<string, object?> map)
            return null;
        foreach (var key in new[] { "Email", "Fax", "Letter", "Message", "Note", "Call", "Task", "Appointment", "Files" })
        {
            if (!map.TryGetValue(key, out var raw) || raw is not IReadOnlyDictionary<string, object?> specific)
                continue;
            if (specific.TryGetValue("ViewData", out var body) || specific.TryGetValue("EditorData", out body))
                return body?.ToString();
        }
        return null;
    }

    /// <summary>
    /// Looks for the reference under three spellings in turn: the key as given, the key with its
    /// first letter upper-cased (group_ref becomes Group_ref), and the camelCase form from the
    /// switch. The first one present is used, and a null value there means no label is applied.
    /// </summary>
    private static void ApplyLabel(
        Dictionary<string, object?> result,
        string referenceKey,
        string labelKey,
        IReadOnlyDictionary<string, string>? labels)
    {
        var camel = referenceKey switch
        {
            "group_ref" => "groupRef",
            "user_ref" => "userRef",
            "topic_ref" => "topicRef",
            "color_ref" => "colorRef",
            _ => referenceKey
        };
        // Indexing the first character requires a non-empty referenceKey. Every caller passes one
        // of four fixed keys.
        var pascal = char.ToUpperInvariant(referenceKey[0]) + referenceKey[1..];
        if (labels is not null &&
            (result.TryGetValue(referenceKey, out var raw) ||
             result.TryGetValue(pascal, out raw) ||
             result.TryGetValue(camel, out raw)) &&
            raw is not null &&
            labels.TryGetValue(raw.ToString()!, out var label))
        {
            result[labelKey] = label;
        }
    }

    /// <summary>
    /// Entries may be maps with a Text field or plain values; plain values are converted and passed
    /// through EncodingRepair.Repair. Blank results are dropped before counting, and nothing is
    /// written when no entry survives, so the count key is absent rather than zero.
    /// </summary>
    private static void AddAddressList(
        Dictionary<string, object?> result,
        string prefix,
        object? raw,
        bool includeAll)
    {
        var values = Enumerate(raw)
            .Select(static address => address is IReadOnlyDictionary<string, object?> map
                ? Text(map, "Text")
                : EncodingRepair.Repair(address?.ToString() ?? string.Empty))
            .Where(static address => !string.IsNullOrWhiteSpace(address))
            .ToArray();
        if (values.Length == 0)
            return;
        result[prefix + "_count"] = values.Length;
        // The count always covers every surviving address. Up to 10 are listed in full. Beyond
        // that, unless includeAll is set, only the first 5 are kept and a truncated flag is added,
        // so 12 addresses give count 12, five entries and truncated true.
        result[prefix] = includeAll || values.Length <= 10 ? values : values.Take(5).ToArray();
        if (!includeAll && values.Length > 10)
            result[prefix + "_truncated"] = true;
    }

    private static void AddAttachments(Dictionary<string, object?> result, object? raw)
    {
        // Entries that are not maps are ignored. The attachments key is written only when at least
        // one map remains.
        var attachments = Enumerate(raw).OfType<IReadOnlyDictionary<string, object?>>().Select(MapAttachment).ToArray();
        if (attachments.Length != 0)
            result["attachments"] = attachments;
    }

    /// <summary>
    /// Missing attachment fields map to null rather than being dropped. The id falls back from ID
    /// to AttachmentID.
    /// </summary>
    private static object MapAttachment(IReadOnlyDictionary<string, object?> attachment) =>
        new Dictionary<string, object?>
        {
            ["id"] = Value(attachment, "ID") ?? Value(attachment, "AttachmentID"),
            ["name"] = Text(attachment, "Name"),
            ["size"] = Value(attachment, "Size"),
            ["content_type"] = Text(attachment, "ContentType"),
            ["revision"] = Value(attachment, "Revision"),
            ["rev_group"] = Value(attachment, "RevGroup"),
            ["content_id"] = Text(attachment, "ContentID"),
            ["created"] = DateValue(attachment, "Created")
        };

    private static void AddUserFields(
        Dictionary<string, object?> result,
        object? raw,
        ReferenceCatalogAccessor? catalog,
        bool include)
    {
        if (!include)
            return;
        // Only map entries become fields, and an empty result leaves user_fields unset.
        var fields = Enumerate(raw).OfType<IReadOnlyDictionary<string, object?>>().Select(field => MapUserField(field, catalog)).ToArray();
        if (fields.Length != 0)
            result["user_fields"] = fields;
    }

    /// <summary>
    /// The field name comes from the catalog definition, then from the catalog's plain name table,
    /// and finally from a placeholder built on the raw FieldRef, such as FieldRef_17. Without a
    /// catalog, both lookups compare false against true, so the placeholder is used.
    /// </summary>
    private static Dictionary<string, object?> MapUserField(
        IReadOnlyDictionary<string, object?> field,
        ReferenceCatalogAccessor? catalog)
    {
        var reference = Value(field, "FieldRef");
        var key = reference?.ToString();
        var definition = key is not null && catalog?.UserFieldDefinitions.TryGetValue(key, out var found) == true ? found : null;
        var name = definition?.Name ??
                   (key is not null && catalog?.UserFields.TryGetValue(key, out var catalogName) == true
                       ? catalogName
                       : $"FieldRef_{reference}");
        var value = Value(field, "Value");
        // Boolean fields store -1 for true and 0 for false. Only those two strings are converted;
        // any other value of a boolean field passes through unchanged.
        if (definition?.DataType == UserFieldDataType.Boolean &&
            value?.ToString() is "0" or "-1")
            value = value.ToString() == "-1";
        // status is not_set only for null or an empty string, so a converted false still counts as
        // filled. A field is marked system when its definition is read-only or its Protects level
        // is 99 or more.
        var mapped = new Dictionary<string, object?>
        {
            ["name"] = name,
            ["value"] = value,
            ["status"] = value is null or "" ? "not_set" : "filled",
            ["is_system"] = definition is not null && (definition.ReadOnly || definition.Protects >= 99)
        };
        // The description is added only when it is non-blank and differs from the name already
        // reported.
        if (!string.IsNullOrWhiteSpace(definition?.Description) && !string.Equals(definition.Description, name, StringComparison.Ordinal))
            mapped["description"] = definition.Description;
        return mapped;
    }

    /// <summary>
    /// The property block is chosen by capitalizing the kind (email becomes Email), or Files for
    /// file. Only email and contact fill any values; for every other kind the map stays empty and
    /// nothing is written.
    /// </summary>
    private static void AddKindSpecific(
        Dictionary<string, object?> result,
        object? raw,
        string kind,
        bool include,
        bool includeRawHeader,
        bool includeAllRecipients)
    {
        if (!include || raw is not IReadOnlyDictionary<string, object?> properties)
            return;
        var key = kind == "file" ? "Files" : char.ToUpperInvariant(kind[0]) + kind[1..];
        if (!properties.TryGetValue(key, out var rawSpecific) || rawSpecific is not IReadOnlyDictionary<string, object?> specific)
            return;
        var values = new Dictionary<string, object?>();
        if (kind == "email")
        {
            values["message_id"] = Text(specific, "MessageID");
            values["reply_to"] = Addresses(specific.GetValueOrDefault("ReplyTo"));
            values["envelope_to"] = Text(specific, "EnvelopeTo");
            AddAddressList(values, "cc", specific.GetValueOrDefault("CC"), includeAllRecipients);
            AddAddressList(values, "bcc", specific.GetValueOrDefault("BCC"), includeAllRecipients);
            if (includeRawHeader)
                values["header"] = Text(specific, "Header");
        }
        else if (kind == "contact")
        {
            values["firstname"] = Text(specific, "Firstname");
            values["lastname"] = Text(specific, "Lastname");
            values["company"] = Text(specific, "Company");
            values["salutation"] = Text(specific, "Salutation");
            values["title"] = Text(specific, "Title");
            values["birthday"] = BirthdayValue(specific, "Birthday");
            values["url"] = Text(specific, "Url");
            values["com_links"] = ComLinks(specific.GetValueOrDefault("ComLinks"));
        }
        // Null and empty-string entries are dropped. The block is written only if some remaining
        // value is not an empty array, so an email whose only remaining entry is an empty reply_to
        // list adds no kind_specific. Once the block is written, empty arrays that sit beside real
        // values are kept.
        var nonEmpty = values.Where(static pair => pair.Value is not null and not "")
            .ToDictionary(static pair => pair.Key, static pair => pair.Value);
        if (nonEmpty.Any(static pair => pair.Value is not Array { Length: 0 }))
            result["kind_specific"] = nonEmpty;
    }

    /// <summary>
    /// Unlike AddAddressList, plain string entries are not passed through EncodingRepair.Repair
    /// here, and the list is never truncated or counted.
    /// </summary>
    private static string[] Addresses(object? raw) =>
        Enumerate(raw).Select(static address => address is IReadOnlyDictionary<string, object?> map
                ? Text(map, "Text")
                : address?.ToString())
            .Where(static address => !string.IsNullOrWhiteSpace(address)).Cast<string>().ToArray();

    /// <summary>
    /// Links whose Kind is 5 are left out, and a missing Kind counts as 0.
    /// </summary>
    private static object[] ComLinks(object? raw) =>
        Enumerate(raw).OfType<IReadOnlyDictionary<string, object?>>()
            .Where(static link => Convert.ToInt32(Value(link, "Kind") ?? 0, CultureInfo.InvariantCulture) != 5)
            .Select(MapCommunicationLink)
            .ToArray();

    /// <summary>
    /// Unknown kind codes become unknown(n), so a kind of 7 reads unknown(7); unknown categories
    /// become their number as text. Angle brackets are trimmed from both ends of the link text.
    /// Preferred defaults to false when it is missing.
    /// </summary>
    private static object MapCommunicationLink(IReadOnlyDictionary<string, object?> link)
    {
        var kind = Convert.ToInt32(Value(link, "Kind") ?? 0, CultureInfo.InvariantCulture);
        var category = Convert.ToInt32(Value(link, "Category") ?? 0, CultureInfo.InvariantCulture);
        var values = new Dictionary<string, object?>
        {
            ["kind"] = kind switch { 0 => "email", 1 => "fax", 2 => "address", 3 => "phone", 4 => "mobile", _ => $"unknown({kind})" },
            ["category"] = category switch { 0 => "none", 1 => "business", 2 => "private", 3 => "invoice", 4 => "supplier", _ => category.ToString(CultureInfo.InvariantCulture) },
            ["value"] = (Text(link, "Text") ?? string.Empty).Trim('<', '>'),
            ["preferred"] = Convert.ToBoolean(Value(link, "Preferred") ?? false, CultureInfo.InvariantCulture)
        };
        // The address key is added only when Address is a map. The resulting map may still be
        // empty if none of its parts are present.
        var address = Address(link.GetValueOrDefault("Address"));
        if (address is not null)
            values["address"] = address;
        return values;
    }

    /// <summary>
    /// Keeps only the parts whose text is non-null, so the result holds between zero and seven
    /// keys.
    /// </summary>
    private static Dictionary<string, object?>? Address(object? raw)
    {
        if (raw is not IReadOnlyDictionary<string, object?> map)
            return null;
        return new KeyValuePair<string, object?>[]
        {
            new("street", Text(map, "Street")), new("supplement", Text(map, "Supplement")),
            new("postal_code", Text(map, "PostalCode")), new("city", Text(map, "City")),
            new("state", Text(map, "State")), new("country", Text(map, "Country")),
            new("house_number", Text(map, "HouseNumber"))
        }.Where(static pair => pair.Value is not null).ToDictionary(static pair => pair.Key, static pair => pair.Value);
    }

    /// <summary>
    /// Invalid remarks are dropped and the rest are sorted ordinally by their ISO date string.
    /// Undated remarks sort first because their key is empty, and OrderBy is stable, so ties keep
    /// their input order.
    /// </summary>
    private static object[] NormalizeRemarks(object? raw) =>
        Enumerate(raw).OfType<IReadOnlyDictionary<string, object?>>()
            .Select(CreateRemark).Where(static remark => remark.IsValid).OrderBy(static remark => remark.SortKey, StringComparer.Ordinal)
            .Select(static remark => remark.Value).ToArray();

    /// <summary>
    /// A remark is valid when it has either non-blank text or a rule name. The author falls back to
    /// the rule name, then to System. source is rule only when a rule is named and the author is
    /// blank; otherwise it is user.
    /// </summary>
    private static (bool IsValid, string SortKey, Dictionary<string, object?> Value) CreateRemark(IReadOnlyDictionary<string, object?> remark)
    {
        var text = Text(remark, "Text") ?? string.Empty;
        var rule = Text(remark, "RuleName");
        var author = Text(remark, "UserName");
        var date = DateValue(remark, "Date");
        var value = new Dictionary<string, object?>
        {
            ["date"] = date,
            ["author"] = author ?? rule ?? "System",
            ["text"] = text,
            ["source"] = !string.IsNullOrWhiteSpace(rule) && string.IsNullOrWhiteSpace(author) ? "rule" : "user"
        };
        return (!string.IsNullOrWhiteSpace(text) || !string.IsNullOrWhiteSpace(rule), date ?? string.Empty, value);
    }

    /// <summary>
    /// Turns any value into a sequence. A JSON array yields its elements, and normalized arrays
    /// pass through unchanged. Strings and other single values, including a lone map (not a
    /// sequence of objects), become one-item sequences, and null yields nothing.
    /// </summary>
    private static IEnumerable<object?> Enumerate(object? value) => value switch
    {
        JsonElement { ValueKind: JsonValueKind.Array } element => element.EnumerateArray().Select(static item => (object?)item),
        not string and IEnumerable<object?> enumerable => enumerable,
        not null => [value],
        _ => []
    };

    /// <summary>
    /// Returns null for a missing key or a null value. JsonElement strings and integers are
    /// unwrapped.
    /// </summary>
    private static object? Value(IReadOnlyDictionary<string, object?> item, string key) =>
        item.TryGetValue(key, out var value) ? Unwrap(value) : null;

    /// <summary>
    /// A map with a Text entry is reduced to that entry, which lets address-like objects be read as
    /// their text. Every non-null result goes through EncodingRepair.Repair, and a missing key
    /// gives null rather than an empty string.
    /// </summary>
    private static string? Text(IReadOnlyDictionary<string, object?> item, string key)
    {
        var value = Value(item, key);
        if (value is IReadOnlyDictionary<string, object?> map && map.TryGetValue("Text", out var nested))
            return EncodingRepair.Repair(Convert.ToString(Unwrap(nested), CultureInfo.InvariantCulture) ?? string.Empty);
        return value is not null ? EncodingRepair.Repair(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty) : null;
    }

    /// <summary>
    /// Zero, negative or unparseable second counts yield null. Positive counts are converted by
    /// ToLocalIso.
    /// </summary>
    private static string? DateValue(IReadOnlyDictionary<string, object?> item, string key)
    {
        return TryLong(item, key, out var seconds) && seconds > 0 ? ToLocalIso(seconds) : null;
    }

    /// <summary>
    /// Unlike DateValue, birthdays are read as plain Unix seconds in UTC and reported as a date
    /// only. They skip the server-time conversion, so no time or offset appears; non-positive
    /// values yield null.
    /// </summary>
    private static string? BirthdayValue(IReadOnlyDictionary<string, object?> item, string key)
    {
        if (!TryLong(item, key, out var seconds) || seconds <= 0)
            return null;
        return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Converts through ServerTimestamps.FromServerSeconds and formats with a numeric offset such
    /// as +02:00. Null and non-positive inputs give null.
    /// </summary>
    public static string? ToLocalIso(long? timestamp) =>
        timestamp is > 0 ? ServerTimestamps.FromServerSeconds(timestamp.Value).ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture) : null;

    /// <summary>
    /// Maps a numeric code to its name by position. Because IntValue returns 0 for missing input, a
    /// missing code always reads as the first name; the fallback is used only for negative or
    /// too-large codes.
    /// </summary>
    private static string EnumValue(IReadOnlyDictionary<string, object?> item, string key, string[] values, string fallback)
    {
        var value = IntValue(item, key);
        return value >= 0 && value < values.Length ? values[value] : fallback;
    }

    /// <summary>
    /// Parses the value's invariant string form. Missing, non-integer or out-of-int-range values
    /// give 0.
    /// </summary>
    private static int IntValue(IReadOnlyDictionary<string, object?> item, string key)
    {
        return int.TryParse(Convert.ToString(Value(item, key), CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
    }

    /// <summary>
    /// Uses the same parsing as IntValue but over the long range, and it reports failure instead of
    /// returning 0, so callers can tell a missing value from zero.
    /// </summary>
    private static bool TryLong(IReadOnlyDictionary<string, object?> item, string key, out long value) =>
        long.TryParse(Convert.ToString(Value(item, key), CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);

    /// <summary>
    /// Leaves non-JSON values untouched. JSON strings become string and integers that fit a long
    /// become long; everything else, including fractions, objects and arrays, stays a JsonElement.
    /// </summary>
    private static object? Unwrap(object? value)
    {
        if (value is not JsonElement element)
            return value;
        return element.ValueKind switch
        {
            JsonValueKind.String => element.GetString(),
            JsonValueKind.Number when element.TryGetInt64(out var number) => number,
            _ => element
        };
    }

    /// <summary>
    /// Recursively converts a JSON value to plain objects: objects become dictionaries with
    /// canonical keys and arrays become object arrays. JSON null and numbers that do not fit a
    /// long, such as 1.5, become null, so fractional values are lost at this stage.
    /// </summary>
    private static object? NormalizeValue(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.Object => NormalizeBackendObject(value),
        JsonValueKind.Array => value.EnumerateArray().Select(NormalizeValue).ToArray(),
        JsonValueKind.String => value.GetString(),
        JsonValueKind.Number when value.TryGetInt64(out var number) => number,
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        _ => null
    };

    /// <summary>
    /// Upper-cases only the first character, so subject becomes Subject and ID stays ID. Two JSON
    /// names that differ only in that letter collapse to one key, which makes ToDictionary in
    /// NormalizeBackendObject throw.
    /// </summary>
    private static string CanonicalKey(string key) => key.Length == 0 ? key : char.ToUpperInvariant(key[0]) + key[1..];
}
