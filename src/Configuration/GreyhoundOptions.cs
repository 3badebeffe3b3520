/*
 * Builds the server's settings from process environment variables, or from a supplied map in their
 * place. FromEnvironment reads each key through Value, which gives null for absent keys, and then
 * applies defaults and the parse helpers for flags, transport, log level and numbers. Process
 * variable names are matched without regard to case, but flag values are compared exactly.
 * PrintMembers shapes the record's ToString output so that the token and password appear masked.
 */
using Microsoft.Extensions.Logging;

namespace Greyhound.Mcp.Configuration;

public sealed record GreyhoundOptions(
    string Host,
    string? BackendToken,
    string? Username,
    string? Password,
    OperatingMode Mode,
    bool AllowSend,
    ServerTransport Transport,
    string? TlsCertificatePath,
    string? TlsKeyPath,
    bool AllowInsecureHttp,
    string PublicUrl,
    int Port,
    string LogPath = "",
    LogLevel MinimumLogLevel = LogLevel.Information,
    bool AllowInsecureBackendTls = false,
    // Spool directory for streaming attachment/run-log downloads.
    string? DownloadDirectory = null,
    // How long the enrichment snapshot/catalogues may be reused before they
    // refetch (seconds).
    int CatalogCacheSeconds = 300,
    // Usage telemetry; set to false to disable it.
    bool TelemetryEnabled = true,
    // Literal bind address for the HTTP listener.
    string? BindAddress = null)
{
    public static GreyhoundOptions FromEnvironment(
        IReadOnlyDictionary<string, string?>? environment = null)
    {
        // A caller-supplied map is used as is, so its own key comparer decides whether lookups
        // ignore case; only the process environment is normalized here.
        environment ??= NormalizeEnvironmentVariables(
            Environment.GetEnvironmentVariables().Cast<System.Collections.DictionaryEntry>());

        var host = Value(environment, "GREYHOUND_HOST")?.Trim().TrimEnd('/');
        var transport = ParseTransport(
            Value(environment, "GREYHOUND_MCP_TRANSPORT"),
            Value(environment, "GREYHOUND_MCP_HTTP"));
        // Only "readonly" in any case gives ReadOnly. Absent or other values run in ReadWrite mode.
        var mode = String.Equals(Value(environment, "GREYHOUND_MCP_MODE"), "readonly",
            StringComparison.OrdinalIgnoreCase)
            ? OperatingMode.ReadOnly
            : OperatingMode.ReadWrite;
        var allowSend = ParseBool(Value(environment, "GREYHOUND_MCP_ALLOW_SEND"), false);
        var allowInsecureHttp = ParseBool(Value(environment, "GREYHOUND_MCP_ALLOW_INSECURE_HTTP"), false);
        var allowInsecureBackendTls = ParseBool(Value(environment, "GREYHOUND_ALLOW_INSECURE_TLS"), false);
        // An absent value, or any text Int32.TryParse rejects, gives 8080. Otherwise the parsed
        // number is kept as it is, including 0 or a negative value.
        var port = Int32.TryParse(Value(environment, "GREYHOUND_MCP_PORT"), out var parsedPort) ? parsedPort : 8080;
        // An empty GREYHOUND_MCP_LOG_PATH stays empty, because ?? only replaces null.
        var logPath = Value(environment, "GREYHOUND_MCP_LOG_PATH")
                      ?? System.IO.Path.Combine(AppContext.BaseDirectory, "logs", "greyhound-mcp.log");
        var minimumLogLevel = ParseLogLevel(Value(environment, "GREYHOUND_MCP_LOG_LEVEL"));
        // Uses the same 300-second fallback as the record's default when the value is absent or
        // not an integer.
        var cacheSeconds = Int32.TryParse(
            Value(environment, "GREYHOUND_MCP_CATALOG_CACHE_SECONDS"), out var parsedCache)
            ? parsedCache
            : 300;
        // Blank gives true here. Any non-blank value other than the four accepted words turns
        // telemetry off, for example "TRUE".
        var telemetry = ParseBool(Value(environment, "GREYHOUND_MCP_TELEMETRY"), true);

        return new GreyhoundOptions(
            host ?? String.Empty,
            Value(environment, "GREYHOUND_TOKEN"),
            Value(environment, "GREYHOUND_USERNAME"),
            Value(environment, "GREYHOUND_PASSWORD"),
            mode,
            allowSend,
            transport,
            Value(environment, "GREYHOUND_MCP_TLS_CERT"),
            Value(environment, "GREYHOUND_MCP_TLS_KEY"),
            allowInsecureHttp,
            Value(environment, "GREYHOUND_PUBLIC_URL") ?? host ?? String.Empty,
            port,
            logPath,
            minimumLogLevel,
            allowInsecureBackendTls,
            Value(environment, "GREYHOUND_MCP_DOWNLOAD_DIR"),
            cacheSeconds,
            telemetry,
            Value(environment, "GREYHOUND_MCP_BIND_ADDRESS")?.Trim());
    }

    /// <summary>
    /// True with a token alone, or with both a username and a password. A username without a
    /// password does not count.
    /// </summary>
    public bool HasBackendCredentials =>
        !String.IsNullOrWhiteSpace(BackendToken) ||
        (!String.IsNullOrWhiteSpace(Username) && !String.IsNullOrWhiteSpace(Password));

    /// <summary>
    /// Build a case-insensitive name→value map from process environment entries.
    /// Windows, WSL, macOS and Unix launchers vary the case of variables; an
    /// ordinal dictionary silently dropped valid settings such as GREYHOUND_MCP_HTTP.
    /// </summary>
    internal static IReadOnlyDictionary<string, string?> NormalizeEnvironmentVariables(
        IEnumerable<System.Collections.DictionaryEntry> entries)
    {
        var values = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in entries)
        {
            // Two variables whose names differ only in case share one key, so whichever the
            // enumeration yields last wins.
            values[(string)entry.Key] = entry.Value?.ToString();
        }

        return values;
    }

    /// <summary>
    /// An absent key and a key present with a null value both give null.
    /// </summary>
    internal static string? Value(IReadOnlyDictionary<string, string?> values, string key) =>
        values.TryGetValue(key, out var value) ? value : null;

    /// <summary>
    /// Names match in any case, such as "debug". Enum.TryParse also accepts numeric text, so "4"
    /// yields Error. Absent or unrecognized text falls back to Information.
    /// </summary>
    private static LogLevel ParseLogLevel(string? value) =>
        Enum.TryParse<LogLevel>(value, ignoreCase: true, out var level)
            ? level
            : LogLevel.Information;

    private static ServerTransport ParseTransport(string? value, string? httpFlag)
    {
        // Either transport "http" in any case or a true GREYHOUND_MCP_HTTP flag selects HTTP.
        // Anything else, including unknown transport names, gives stdio.
        if (String.Equals(value, "http", StringComparison.OrdinalIgnoreCase) ||
            ParseBool(httpFlag, false))
        {
            return ServerTransport.Http;
        }

        return ServerTransport.Stdio;
    }

    private static bool ParseBool(string? value, bool defaultValue)
    {
        if (String.IsNullOrWhiteSpace(value))
        {
            return defaultValue;
        }

        // The comparison is exact and case-sensitive, so "Yes" or "ON" count as false rather than
        // falling back to the default.
        return value == "1" || value == "true" || value == "yes" || value == "on";
    }

    /// <summary>
    /// Replaces the record's generated member printing, so ToString shows "***" for a set token or
    /// password and nothing when it is null. The raw BindAddress text and the computed
    /// HasBackendCredentials are printed as well.
    /// </summary>
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append("Host = ").Append(Host);
        builder.Append(", BackendToken = ").Append(BackendToken is null ? null : "***");
        builder.Append(", Username = ").Append(Username);
        builder.Append(", Password = ").Append(Password is null ? null : "***");
        builder.Append(", Mode = ").Append(Mode.ToString());
        builder.Append(", AllowSend = ").Append(AllowSend.ToString());
        builder.Append(", Transport = ").Append(Transport.ToString());
        builder.Append(", TlsCertificatePath = ").Append(TlsCertificatePath);
        builder.Append(", TlsKeyPath = ").Append(TlsKeyPath);
        builder.Append(", AllowInsecureHttp = ").Append(AllowInsecureHttp.ToString());
        builder.Append(", PublicUrl = ").Append(PublicUrl);
        builder.Append(", Port = ").Append(Port.ToString());
        builder.Append(", LogPath = ").Append(LogPath);
        builder.Append(", MinimumLogLevel = ").Append(MinimumLogLevel.ToString());
        builder.Append(", AllowInsecureBackendTls = ").Append(AllowInsecureBackendTls.ToString());
        builder.Append(", DownloadDirectory = ").Append(DownloadDirectory);
        builder.Append(", CatalogCacheSeconds = ").Append(CatalogCacheSeconds.ToString());
        builder.Append(", TelemetryEnabled = ").Append(TelemetryEnabled.ToString());
        builder.Append(", BindAddress = ").Append(BindAddress);
        builder.Append(", HasBackendCredentials = ").Append(HasBackendCredentials.ToString());
        return true;
    }
}
