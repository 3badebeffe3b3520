/*
 * Turns Greyhound reference lists (topics, groups, users, colors, user fields, filters), the
 * caller's identity and server details into compact dictionaries with snake_case keys. Each list
 * method awaits a client call, normalizes it through BackendResponse.AsDictionaryAsync and hands
 * it to List, which flattens the response into entries through Entries and maps each one. Every
 * field read goes through Property, which tries the PascalCase name and then the camelCase name,
 * and through Unwrap, which turns JsonElement values into plain values; Text also passes strings
 * through EncodingRepair.Repair. GetServerInfoAsync merges server info with optional settings into
 * highlights, and GetMcpInfoAsync reports build versions, options and a license-adjusted operating
 * mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Configuration;
using Greyhound.Mcp.Enrichment;
using Greyhound.Mcp.GreyhoundLib.Colors;
using Greyhound.Mcp.GreyhoundLib.Filters;
using Greyhound.Mcp.GreyhoundLib.Groups;
using Greyhound.Mcp.GreyhoundLib.Info;
using Greyhound.Mcp.GreyhoundLib.Topics;
using Greyhound.Mcp.GreyhoundLib.UserFields;
using Greyhound.Mcp.GreyhoundLib.Users;

namespace Greyhound.Mcp.Services;

/// <summary>Normalizes Greyhound reference-list responses for reliable agent consumption.</summary>
public sealed class LookupService : ILookupService
{
  /// <summary>
  /// LookupFilterAsync keeps a filter when the search text is a case-insensitive substring of any
  /// one of these fields.
  /// </summary>
  private static readonly string[] FilterSearchFields = ["Name", "Path", "Keywords"];
  /// <summary>
  /// Each pair maps an output highlight key to candidate source property names. AddHighlights tries
  /// the names in order and keeps the first non-null value.
  /// </summary>
  private static readonly (string Highlight, string[] Source)[] InfoHighlights =
  [
    ("version", ["Version"]),
    ("public_url", ["PublicUrl"]),
    ("public_host", ["PublicHost"]),
    ("hostname", ["Hostname"]),
    ("edition", ["Edition"]),
    ("server_time", ["ServerTime"]),
    ("server_time_zone", ["ServerTimeZone"])
  ];
  /// <summary>
  /// Applied only when the settings call succeeded. Otherwise these keys are simply absent from the
  /// highlights.
  /// </summary>
  private static readonly (string Highlight, string[] Source)[] SettingsHighlights =
  [
    ("max_search_results", ["MaxSearchResults"]),
    ("elements_per_page", ["ElementsPerPage"]),
    ("elements_per_list", ["ElementsPerList"]),
    ("events_per_page", ["EventsPerPage"]),
    ("events_per_day", ["EventsPerDay"]),
    ("use_item_count", ["UseItemCount"]),
    ("allow_delete", ["AllowDelete"]),
    ("currency_code", ["CurrencyCode"]),
    ("country_prefix", ["CountryPrefix"])
  ];

  /// <summary>
  /// options and licenses may be null; GetMcpInfoAsync and EffectiveModeAsync then fall back to
  /// defaults.
  /// </summary>
  private ILookupClient client;
  private GreyhoundOptions options;
  private LicenseService licenses;

  /// <summary>Optional options/licenses supply the configured and effective mode for getMcpInfo.</summary>
  public LookupService(ILookupClient client, GreyhoundOptions options = null, LicenseService licenses = null)
  {
    this.client = client;
    this.options = options;
    this.licenses = licenses;
  }

  public async Task<object> ListTopicsAsync(CancellationToken cancellationToken = default)
  {
    // When Name is missing or null, the topic name falls back to Label.
    return List(await BackendResponse.AsDictionaryAsync<IReadOnlyList<RpcTopic>>(client.Topic.GetCompleteListAsync(true, cancellationToken)), "topics", entry => new Dictionary<string, object>
    {
      ["id"] = Field(entry, "ID"),
      ["name"] = Text(entry, "Name") ?? Text(entry, "Label"),
      ["description"] = Text(entry, "Description"),
      ["path"] = Text(entry, "Path")
    });
  }

  public async Task<object> ListGroupsAsync(CancellationToken cancellationToken = default)
  {
    return List(await BackendResponse.AsDictionaryAsync<IReadOnlyList<RpcGroup>>(client.Group.GetCompleteListAsync(null, cancellationToken)), "groups", entry =>
    {
      // A blank sender address counts as none. For example, "  " gives sender_email null and
      // can_send_email false.
      var email = Text(entry, "Email");
      return new Dictionary<string, object>
      {
        ["id"] = Field(entry, "ID"),
        ["name"] = Text(entry, "Name"),
        ["path"] = Text(entry, "Path"),
        ["sender_email"] = string.IsNullOrWhiteSpace(email) ? null : email,
        ["can_send_email"] = !string.IsNullOrWhiteSpace(email)
      };
    });
  }

  public async Task<object> ListUsersAsync(CancellationToken cancellationToken = default)
  {
    // The display name falls back to Username when FormattedName is absent.
    return List(await BackendResponse.AsDictionaryAsync<IReadOnlyList<RpcUserItem>>(client.User.GetListAsync(null, cancellationToken)), "users", entry => new Dictionary<string, object>
    {
      ["id"] = Field(entry, "ID"),
      ["username"] = Text(entry, "Username"),
      ["name"] = Text(entry, "FormattedName") ?? Text(entry, "Username")
    });
  }

  /// <summary>The authenticated caller with their effective user + system rights.</summary>
  public async Task<object> GetCurrentUserAsync(CancellationToken cancellationToken = default)
  {
    // Value may be null, so every access below uses ?. and a null result yields an empty
    // dictionary.
    var info = (await client.User.GetUserInfoAsync(cancellationToken)).Value;
    var result = new Dictionary<string, object>(StringComparer.Ordinal);
    // The id is included only when it is positive; 0 or a missing ID leaves the key out.
    if (info?.ID is > 0)
      result["id"] = info.ID;
    AddText(result, "username", info?.Username);
    AddText(result, "formatted_name", info?.FormattedName);
    // A rights list is added only when it contains at least one non-blank entry.
    AddRights(result, "system_right", info?.SystemRights);
    AddRights(result, "personal_rights", info?.PersonalRights);
    return result;
  }

  public async Task<object> ListColorsAsync(CancellationToken cancellationToken = default)
  {
    return List(await BackendResponse.AsDictionaryAsync<IReadOnlyList<RpcColor>>(client.Color.GetCompleteListAsync(null, cancellationToken)), "colors", entry => new Dictionary<string, object>
    {
      ["id"] = Field(entry, "ID"),
      ["name"] = Text(entry, "Name")
    });
  }

  public async Task<object> ListUserFieldsAsync(CancellationToken cancellationToken = default)
  {
    // Each entry is mapped by UserField, which also converts data types and validation values.
    return List(await BackendResponse.AsDictionaryAsync<IReadOnlyList<RpcUserField>>(client.UserField.GetListAsync(cancellationToken)), "user_fields", UserField);
  }

  public async Task<object> LookupFilterAsync(string name, CancellationToken cancellationToken = default)
  {
    // The complete list is fetched and then filtered locally. A null or blank name matches every
    // filter.
    var response = await BackendResponse.AsDictionaryAsync<IReadOnlyList<RpcFilter>>(client.Filter.GetCompleteListAsync(true, cancellationToken));
    var filters = response.Values.SelectMany(Entries).Where(filter => string.IsNullOrWhiteSpace(name) ||
      FilterSearchFields.Any(field => (Text(filter, field) ?? string.Empty).Contains(name, StringComparison.OrdinalIgnoreCase)))
      .Select(filter => new Dictionary<string, object>
      {
        ["id"] = Field(filter, "ID"),
        ["name"] = Text(filter, "Name"),
        ["path"] = Text(filter, "Path")
      }).ToArray();
    return new Dictionary<string, object> { ["count"] = filters.Length, ["filters"] = filters };
  }

  /// <summary>Compact server highlights; raw dictionaries are retained for deeper diagnostics.</summary>
  public async Task<object> GetServerInfoAsync(CancellationToken cancellationToken = default)
  {
    // A failure here propagates to the caller, unlike the settings call below.
    var info = await BackendResponse.AsDictionaryAsync<RpcServerInfo>(client.Info.GetServerInfoAsync(true, cancellationToken));
    IReadOnlyDictionary<string, object> settings = null;
    // Only HTTP, invalid-operation and JSON exceptions are swallowed; any other exception still
    // propagates. A null settings value makes AddHighlights skip all settings highlights.
    try { settings = await BackendResponse.AsDictionaryAsync<RpcServerSettings>(client.Info.GetServerSettingsAsync(cancellationToken)); }
    catch (Exception exception) when (exception is System.Net.Http.HttpRequestException or InvalidOperationException or JsonException)
    { settings = null; } // Settings is optional when the caller lacks configuration visibility.
    var highlights = new Dictionary<string, object>(StringComparer.Ordinal);
    AddHighlights(highlights, info, InfoHighlights);
    AddHighlights(highlights, settings, SettingsHighlights);
    // This is written after the other highlights, so it replaces any earlier value under the same
    // key. It is derived solely from the info Features array.
    highlights["mcp_licenses"] = McpLicenseHighlight(info);
    return new Dictionary<string, object>(StringComparer.Ordinal) { ["highlights"] = highlights, ["raw_info"] = info, ["raw_settings"] = settings };
  }

  /// <summary>Operating mode, server identity, and the running build version for client diagnostics.</summary>
  public async Task<object> GetMcpInfoAsync(CancellationToken cancellationToken = default)
  {
    var assembly = typeof(LookupService).Assembly;
    // Falls back to "1.0.0" when the assembly has no informational version attribute.
    var productVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "1.0.0";
    // Prefer the assembly's file version, falling back to the assembly version.
    var fileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? assembly.GetName().Version?.ToString() ?? "1.0.0.0";
    // Prefer the running executable's FileVersion.
    try
    {
      // The executable's own FileVersion overrides the assembly-derived value. Any exception in
      // this block is ignored, so the earlier fallback stands.
      var path = Environment.ProcessPath;
      if (path is { Length: > 0 } && System.IO.File.Exists(path))
      {
        var file = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
        if (!string.IsNullOrWhiteSpace(file.FileVersion))
          fileVersion = file.FileVersion;
      }
    }
    catch { }
    // The reported mode can be lower than the configured one; see EffectiveModeAsync.
    var mode = await EffectiveModeAsync(cancellationToken);
    return new Dictionary<string, object>(StringComparer.Ordinal)
    {
      ["name"] = "Greyhound.Mcp",
      ["version"] = productVersion,
      ["product_version"] = productVersion,
      ["file_version"] = fileVersion,
      ["mode"] = mode.ToString().ToLowerInvariant(),
      ["allow_send"] = options?.AllowSend ?? false,
      ["transport"] = options?.Transport.ToString().ToLowerInvariant() ?? "stdio",
      ["download_dir"] = options?.DownloadDirectory,
      ["public_url"] = options?.PublicUrl
    };
  }

  /// <summary>Configured mode (default <c>ReadWrite</c>), lowered to <c>ReadOnly</c> when the license status does not allow write/config access.</summary>
  private async Task<OperatingMode> EffectiveModeAsync(CancellationToken cancellationToken)
  {
    // A ReadOnly configuration is never raised. For example, with ReadWrite configured, licenses
    // present and status.Allows returning false for Write|Config, the result is ReadOnly.
    var configured = options?.Mode ?? OperatingMode.ReadWrite;
    if (configured == OperatingMode.ReadOnly || licenses == null) return configured;
    var status = await licenses.GetStatusAsync(cancellationToken);
    return status.Allows(McpLicense.Write | McpLicense.Config) ? configured : OperatingMode.ReadOnly;
  }

  private static Dictionary<string, object> McpLicenseHighlight(IReadOnlyDictionary<string, object> info)
  {
    // Features counts only when it is a JSON array, and non-string items inside it are skipped.
    // Any other shape gives an empty feature list, so all three flags come out false.
    var features = info.TryGetValue("Features", out var raw) && raw is JsonElement element && element.ValueKind == JsonValueKind.Array
        ? element.EnumerateArray().Where(entry => entry.ValueKind == JsonValueKind.String).Select(entry => entry.GetString())
        : Array.Empty<string>();
    // The combined flags are split into one boolean per license, each keyed by that license's
    // feature name.
    var tackled = McpLicenses.FromFeatures(features);
    return new Dictionary<string, object>(StringComparer.Ordinal)
    {
      [McpLicenses.FeatureName(McpLicense.Read)] = tackled.HasFlag(McpLicense.Read),
      [McpLicenses.FeatureName(McpLicense.Write)] = tackled.HasFlag(McpLicense.Write),
      [McpLicenses.FeatureName(McpLicense.Config)] = tackled.HasFlag(McpLicense.Config)
    };
  }

  private static void AddText(Dictionary<string, object> result, string key, string value)
  {
    // Null, empty or whitespace values leave the key absent rather than storing an empty string.
    if (!string.IsNullOrWhiteSpace(value)) result[key] = value;
  }

  private static void AddRights(Dictionary<string, object> result, string key, IReadOnlyList<string> rights)
  {
    // Blank entries are dropped before the count check, so a list holding only blanks adds
    // nothing.
    var present = rights?.Where(right => !string.IsNullOrWhiteSpace(right)).ToArray();
    if (present is { Length: > 0 }) result[key] = present;
  }

  private static void AddHighlights(Dictionary<string, object> target,
    IReadOnlyDictionary<string, object> source, (string Highlight, string[] Source)[] mapping)
  {
    // A missing source, such as settings that failed to load, adds nothing.
    if (source == null) return;
    foreach (var (highlight, names) in mapping)
    {
      // If every candidate name is missing or null, the highlight key is left out instead of being
      // set to null.
      var value = names.Select(name => Property(source, name)).FirstOrDefault(candidate => candidate != null);
      if (value != null) target[highlight] = value;
    }
  }

  private static object Property(IReadOnlyDictionary<string, object> source, string name)
  {
    // Normalized responses preserve PascalCase; also accept the camelCase wire shape defensively.
    var camel = name == "ID" ? "id" : name.Length == 0 ? name : char.ToLowerInvariant(name[0]) + name[1..];
    // The PascalCase key is checked first. A key that is present but holds JSON null falls through
    // to the camelCase key, for example "ID" then "id", or "PublicUrl" then "publicUrl".
    foreach (var key in new[] { name, camel })
      if (source.TryGetValue(key, out var value) && Unwrap(value) is { } present) return present;
    return null;
  }

  /// <summary>
  /// Numbers that fit Int64 become long, and others become their JSON text, for example 1.5 gives
  /// "1.5". Objects and arrays become raw JSON text, and values that are not JsonElement are
  /// returned unchanged.
  /// </summary>
  private static object Unwrap(object value) => value is JsonElement element ? element.ValueKind switch
    {
      JsonValueKind.Undefined or JsonValueKind.Null => null,
      JsonValueKind.String => element.GetString(),
      JsonValueKind.Number => element.TryGetInt64(out var integer) ? integer : element.ToString(),
      JsonValueKind.True => true,
      JsonValueKind.False => false,
      _ => element.ToString()
    }
    : value;

  /// <summary>
  /// A response that has its own ID is treated as a single entry. Otherwise every top-level value
  /// is flattened through Entries. include defaults to keeping every entry, and none of the callers
  /// here pass it.
  /// </summary>
  private static Dictionary<string, object> List(IReadOnlyDictionary<string, object> response,
    string key, Func<IReadOnlyDictionary<string, object>, object> map, Func<IReadOnlyDictionary<string, object>, bool> include = null)
  {
    var entries = Field(response, "ID") == null
        ? response.Values.SelectMany(Entries)
        : new[] { response };
    // count always equals the length of the mapped array, so an empty response gives count 0 and
    // an empty list.
    var values = entries.Where(entry => include?.Invoke(entry) ?? true).Select(map).ToArray();
    return new Dictionary<string, object> { ["count"] = values.Length, [key] = values };
  }

  /// <summary>
  /// Array items are deserialized into Dictionary&lt;string, object&gt;, whose values are
  /// JsonElements, which is why reads go through Unwrap. Non-object array items are dropped, and
  /// unrecognized values yield no entries.
  /// </summary>
  private static IEnumerable<IReadOnlyDictionary<string, object>> Entries(object value) => value switch
  {
    JsonElement element when element.ValueKind == JsonValueKind.Array => element.EnumerateArray()
      .Where(item => item.ValueKind == JsonValueKind.Object)
      .Select(item => JsonSerializer.Deserialize<Dictionary<string, object>>(item)),
    IReadOnlyDictionary<string, object> entry => new[] { entry },
    IEnumerable<object> list => list.OfType<IReadOnlyDictionary<string, object>>(),
    _ => Array.Empty<IReadOnlyDictionary<string, object>>()
  };

  // Typed services return PascalCase dictionaries; raw client callers may still pass camelCase JSON.
  private static object Field(IReadOnlyDictionary<string, object> entry, string name)
  {
    // Every field read in the list mappers goes through this single point, so casing and
    // unwrapping behave the same everywhere.
    return Property(entry, name);
  }

  private static string Text(IReadOnlyDictionary<string, object> entry, string name)
  {
    // Numbers and booleans are stringified as well, and every text value is passed through
    // EncodingRepair.Repair.
    var raw = Field(entry, name)?.ToString();
    return raw == null ? null : EncodingRepair.Repair(raw);
  }

  private static Dictionary<string, object> UserField(IReadOnlyDictionary<string, object> entry)
  {
    // A missing name becomes an empty string rather than null, unlike the other text fields.
    var name = Text(entry, "Name") ?? string.Empty;

    // Validation values are newline-separated.
    var values = Text(entry, "Validation")?.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    // A missing DataType defaults to 8, which maps to "string". A non-numeric value makes Convert
    // throw. Unwrapped JSON numbers arrive as long, which Convert accepts.
    var dataTypeID = Convert.ToInt32(Field(entry, "DataType") ?? 8, CultureInfo.InvariantCulture);
    var isReadonly = Convert.ToBoolean(Field(entry, "ReadOnly") ?? false, CultureInfo.InvariantCulture);
    // A missing Protects value counts as 0, so the field is not a system field unless it is
    // read-only.
    var protects = Convert.ToInt32(Field(entry, "Protects") ?? 0, CultureInfo.InvariantCulture);

    // For example, validation "A\r\nB\n\n C " yields ["A","B","C"], while an empty split gives
    // null. ReadOnly false with Protects 99 gives is_system true and readonly false.
    return new() {
      ["id"] = Field(entry, "ID"),
      ["name"] = name,
      ["description"] = Text(entry, "Description"),
      ["data_type"] = dataTypeID switch
      {
        1 => "int",
        2 => "int64",
        3 => "bool",
        4 => "date",
        5 => "percent",
        7 => "currency",
        _ => "string"
      },
      // System fields are readonly or have a protect level of 99 or more.
      ["is_system"] = isReadonly || protects >= 99,
      ["readonly"] = isReadonly,
      ["values"] = values is { Length: > 0 } ? values : null
    };
  }
}
