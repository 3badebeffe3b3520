using Microsoft.AspNetCore.Http;

namespace Greyhound.Mcp.Transport;

/// <summary>
/// Requires a non-empty Authorization header (Bearer or Basic) on requests to the MCP endpoint.
/// </summary>
public sealed class HttpAuthenticationMiddleware
{
    private readonly RequestDelegate _next;

    public HttpAuthenticationMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    // The MCP Streamable HTTP `MCP-Protocol-Version` request header.
    private const string ProtocolVersionHeader = "MCP-Protocol-Version";

    // The MCP Streamable HTTP `Mcp-Session-Id` header.
    private const string SessionIdHeader = "Mcp-Session-Id";

    // The MCP protocol revision assumed when a request within an existing session carries no version header.
    private const string ProtocolFallback = "2025-03-26";

    /// <summary>Revisions this transport accepts — any other value is rejected up front with a JSON error.</summary>
    private static readonly HashSet<string> SupportedProtocolVersions = new(StringComparer.Ordinal)
    {
        "2025-03-26",
        "2025-06-18",
        "2025-11-25",
    };

    /// <summary>Reports an absent/empty or unsupported authorization as HTTP 401 + JSON.</summary>
    public async Task InvokeAsync(HttpContext context)
    {
        // As in the catalog middleware, only "/mcp" and its sub-paths are checked.
        if (!context.Request.Path.StartsWithSegments("/mcp"))
        {
            await _next(context);
            return;
        }

        // An absent header gives an empty string here. Repeated header values are joined with
        // commas.
        var authorization = context.Request.Headers.Authorization.ToString();
        if (string.IsNullOrWhiteSpace(authorization))
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            await context.Response.WriteAsJsonAsync(new { error = "missing_authorization" });
            return;
        }

        // Only the scheme prefix is checked, case-insensitively, and the credential itself is not
        // verified. "Bearer" with nothing after it has no trailing space and is rejected.
        if (!authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) &&
            !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            await context.Response.WriteAsJsonAsync(new { error = "unsupported_authorization_scheme" });
            return;
        }

        var protocolVersion = context.Request.Headers[ProtocolVersionHeader].ToString();
        if (string.IsNullOrEmpty(protocolVersion))
        {
            // No version header: default to the baseline revision when the request belongs to an
            // existing session; otherwise leave the request untouched for the downstream transport.
            if (context.Request.Headers.ContainsKey(SessionIdHeader))
            {
                // The header is written back onto the request so the downstream transport sees a
                // version. Requests with neither a version nor a session id stay untouched.
                context.Request.Headers[ProtocolVersionHeader] = ProtocolFallback;
            }
        }
        else if (!SupportedProtocolVersions.Contains(protocolVersion))
        {
            // The credential checks run first, so a request with a bad credential gets 401
            // whatever its version. Versions are matched exactly and case-sensitively.
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            await context.Response.WriteAsJsonAsync(new { error = "unsupported_mcp_protocol_version" });
            return;
        }

        await _next(context);
    }
}
