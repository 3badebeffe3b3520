/*
 * Passes the current HTTP request's Authorization header on for backend calls, but only when it
 * uses the Bearer or Basic scheme; anything else gives null.
 */
using Microsoft.AspNetCore.Http;

namespace Greyhound.Mcp.Client;

public sealed class HttpRequestBackendCredentialAccessor(IHttpContextAccessor httpContextAccessor) : IBackendCredentialAccessor
{
    public string? AuthorizationHeaderValue
    {
        get
        {
            // Null when there is no current request, and an absent header turns into an empty
            // string.
            var authorization = httpContextAccessor.HttpContext?.Request.Headers.Authorization.ToString();
            if (!string.IsNullOrWhiteSpace(authorization))
            {
                return IsSupportedScheme(authorization) ? authorization : null;
            }

            return null;
        }
    }

    /// <summary>
    /// The match ignores case but needs the trailing space, so "bearer x" passes while "Bearer"
    /// alone or "Digest x" does not.
    /// </summary>
    private static bool IsSupportedScheme(string value)
        => value.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
            || value.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase);
}
