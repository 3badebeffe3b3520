using Greyhound.Mcp.Client;
using Greyhound.Mcp.Configuration;
using Greyhound.Mcp.Enrichment;
using Greyhound.Mcp.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Greyhound.Mcp.Transport;

/// <summary>
/// Populates the reference catalog for the current caller's credential and caches it under a key
/// derived from that credential, so tool handlers see a populated catalog on MCP requests.
/// </summary>
public sealed class CatalogPopulationMiddleware
{
    private readonly RequestDelegate _next;
    private readonly CatalogCache _cache;
    private readonly GreyhoundOptions _options;

    public CatalogPopulationMiddleware(RequestDelegate next, CatalogCache cache, GreyhoundOptions options)
    {
        _next = next;
        _cache = cache;
        _options = options;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        // Only the MCP endpoint needs a catalog. StartsWithSegments matches "/mcp" and "/mcp/..."
        // but not "/mcpx"; every other path passes straight through.
        if (!context.Request.Path.StartsWithSegments("/mcp"))
        {
            await _next(context);
            return;
        }

        var accessor = context.RequestServices.GetRequiredService<IBackendCredentialAccessor>();
        var authorization = accessor.AuthorizationHeaderValue;

        // No credential to key the cache by → nothing to load or cache.
        if (string.IsNullOrWhiteSpace(authorization))
        {
            await _next(context);
            return;
        }

        var catalog = context.RequestServices.GetRequiredService<ReferenceCatalogAccessor>();

        // The key comes from the credential, so each caller gets a catalog loaded with its own
        // credential and never sees another caller's entry.
        var key = CatalogCache.KeyFor(authorization);

        if (_cache.TryGet(key, out var cached))
        {
            // Cache hit: the request's catalog takes the cached collection references, and the
            // backend is not called.
            CopyInto(catalog, cached);
        }
        else
        {
            var loader = context.RequestServices.GetRequiredService<StartupCatalogLoader>();
            // The clone below reads from the request's catalog, so this load has to fill that same
            // scoped accessor first.
            await loader.LoadAsync(context.RequestAborted);

            // A separate accessor instance is cached instead of the request-scoped one. Its
            // collections are shared by reference, so no request may change them in place.
            _cache.Set(key, Clone(catalog), TimeSpan.FromSeconds(_options.CatalogCacheSeconds));
        }

        await _next(context);
    }

    /// <summary>Copies the catalog's collection references from <paramref name="source"/> to <paramref name="target"/>.</summary>
    private static void CopyInto(ReferenceCatalogAccessor target, ReferenceCatalogAccessor source)
    {
        target.Groups = source.Groups;
        target.GroupEmails = source.GroupEmails;
        target.GroupPaths = source.GroupPaths;
        target.Users = source.Users;
        target.UserLogins = source.UserLogins;
        target.Topics = source.Topics;
        target.TopicPaths = source.TopicPaths;
        target.Colors = source.Colors;
        target.UserFields = source.UserFields;
        target.UserFieldDefinitions = source.UserFieldDefinitions;
    }

    /// <summary>
    /// This is a shallow copy: a new accessor that holds the same collection instances.
    /// </summary>
    private static ReferenceCatalogAccessor Clone(ReferenceCatalogAccessor source)
    {
        var copy = new ReferenceCatalogAccessor();
        CopyInto(copy, source);
        return copy;
    }
}
