/*
 * Builds one shared GreyhoundHttpClient and hands it to every RPC wrapper and the download helper,
 * so all calls share one connection, one host and one set of credentials. The transport receives
 * two callbacks that read the authorization header value on demand. The second callback also
 * evicts the catalog cache entry tied to that header value. Disposing the client disposes only
 * that shared transport.
 */
using Greyhound.Mcp.Configuration;
using Greyhound.Mcp.Enrichment;
using Greyhound.Mcp.GreyhoundLib.Categories;
using Greyhound.Mcp.GreyhoundLib.Colors;
using Greyhound.Mcp.GreyhoundLib.Filters;
using Greyhound.Mcp.GreyhoundLib.Groups;
using Greyhound.Mcp.GreyhoundLib.Info;
using Greyhound.Mcp.GreyhoundLib.Items;
using Greyhound.Mcp.GreyhoundLib.Signatures;
using Greyhound.Mcp.GreyhoundLib.TextBlocks;
using Greyhound.Mcp.GreyhoundLib.Templates;
using Greyhound.Mcp.GreyhoundLib.Topics;
using Greyhound.Mcp.GreyhoundLib.UserFields;
using Greyhound.Mcp.GreyhoundLib.Users;

namespace Greyhound.Mcp.Client;

public sealed class GreyhoundClient : IRawReadEndpointClient, ILookupClient, ITextBlockClient, IAttachmentClient, IItemLockClient, IItemClassificationClient, IItemMetadataClient, ICommunicationClient, IDraftClient, IContactMutationClient, IAssignmentClient, IItemContentClient, IItemNumberClient, IStartupCatalogClient, ITelemetryClient, IGroupAdministrationClient, ICategoryAdministrationClient, IFilterAdministrationClient, IUserFieldAdministrationClient, ITextBlockAdministrationClient, ISignatureAdministrationClient, ITemplateAdministrationClient, IDisposable {
    private readonly GreyhoundHttpClient rpcTransport;
    public RpcFilters Filter { get; }
    public RpcItems Item { get; }
    public RpcTopics Topic { get; }
    public RpcColors Color { get; }
    public RpcGroups Group { get; }
    public RpcUsers User { get; }
    public RpcUserFields UserField { get; }
    public RpcTextBlocks TextBlock { get; }
    public RpcCategories Category { get; }
    public RpcInfo Info { get; }
    public RpcSignatures Signature { get; }
    public RpcTemplates Template { get; }
    public IGreyhoundDownloads Download { get; }
    public GreyhoundClient(HttpClient httpClient, GreyhoundOptions options, IBackendCredentialAccessor? credentialAccessor = null, CatalogCache? catalogCache = null) {
        // With no accessor supplied, credentials come from the options object itself.
        IBackendCredentialAccessor credentials = credentialAccessor ?? new StaticBackendCredentialAccessor(options);
        // The header value is read through a lambda rather than captured once, so each use sees
        // whatever the accessor currently holds.
        rpcTransport = new GreyhoundHttpClient(httpClient, new GreyhoundHttpClientOptions(options.Host, null), () => credentials.AuthorizationHeaderValue, () => {
            string? key = credentials.AuthorizationHeaderValue;
            // Eviction is skipped when no cache was given or the header value is null or blank,
            // since no cache key can be built from it.
            if (catalogCache is not null && !string.IsNullOrWhiteSpace(key)) {
                catalogCache.Evict(CatalogCache.KeyFor(key));
            }
        });
        // Each wrapper receives the same transport instance as its IRpcCaller, so they must not
        // outlive this client's disposal.
        Filter = new RpcFilters(rpcTransport);
        Item = new RpcItems(rpcTransport);
        Topic = new RpcTopics(rpcTransport);
        Color = new RpcColors(rpcTransport);
        Group = new RpcGroups(rpcTransport);
        User = new RpcUsers(rpcTransport);
        UserField = new RpcUserFields(rpcTransport);
        TextBlock = new RpcTextBlocks(rpcTransport);
        Category = new RpcCategories(rpcTransport);
        Info = new RpcInfo(rpcTransport);
        Signature = new RpcSignatures(rpcTransport);
        Template = new RpcTemplates(rpcTransport);
        Download = new GreyhoundDownloads(rpcTransport);
    }
    /// <summary>
    /// The wrappers hold no resources of their own, so disposing the shared transport is all the
    /// cleanup this client does.
    /// </summary>
    public void Dispose() {
        rpcTransport.Dispose();
    }
}
