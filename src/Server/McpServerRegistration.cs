/*
 * Wires the server into a dependency-injection container. One extension method picks a service
 * lifetime from the configured transport, then registers options, credential access, the typed
 * backend HTTP client, the logic services and the MCP tools. Under the HTTP transport, per-request
 * pieces are scoped and backend credentials come from the current request. Under stdio they are
 * singletons and credentials come from the options. Every backend client interface resolves to
 * GreyhoundClient, services consume those interfaces, and tool classes sit above them. Tool calls
 * pass through telemetry, exception, license and argument filters, and tool schemas, annotations
 * and read-only removal are applied when server options are built.
 */
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Configuration;
using Greyhound.Mcp.Enrichment;
using Greyhound.Mcp.Services;
using Greyhound.Mcp.Tools.Administration;
using Greyhound.Mcp.Tools.Attachments;
using Greyhound.Mcp.Tools.Classification;
using Greyhound.Mcp.Tools.Communication;
using Greyhound.Mcp.Tools.Contacts;
using Greyhound.Mcp.Tools.Items;
using Greyhound.Mcp.Tools.Locking;
using Greyhound.Mcp.Tools.Lookups;
using Greyhound.Mcp.Tools.Metadata;
using Greyhound.Mcp.Tools.TextBlocks;
using Microsoft.Extensions.DependencyInjection;
using ModelContextProtocol.Protocol;
using System.Net.Http;
using System.Text.Json;

namespace Greyhound.Mcp.Server;

/// <summary>Composition root that keeps client, service, and MCP tool layers separate.</summary>
public static class McpServerRegistration
{
    /// <summary>
    /// Registrations are appended with Add rather than replaced, so calling this twice on one
    /// collection would add duplicate descriptors. The caller supplies options that are already
    /// built.
    /// </summary>
    public static IServiceCollection AddGreyhoundMcp(
        this IServiceCollection services,
        GreyhoundOptions options)
    {
        // Http yields Scoped, so each request scope gets its own instances. Stdio, or any other
        // transport value, yields Singleton, so one instance serves the whole process.
        var lifetime = options.Transport == ServerTransport.Http
            ? ServiceLifetime.Scoped
            : ServiceLifetime.Singleton;
        // The exact object passed in is served for every GreyhoundOptions request; later factories
        // read DownloadDirectory and Transport from it.
        services.AddSingleton(options);
        // Shares the transport lifetime with the classification and metadata service factories
        // that resolve it: one instance per request scope under HTTP and one per process under
        // stdio.
        services.Add(new ServiceDescriptor(
            typeof(ReferenceCatalogAccessor),
            typeof(ReferenceCatalogAccessor),
            lifetime));
        // These three stay singletons whatever the transport, so any state they hold is shared
        // across all requests and scopes.
        services.AddSingleton<ToolAccessPolicy>();
        services.AddSingleton<LicenseCache>();
        services.AddSingleton<TelemetryAvailability>();
        services.AddTransportServices(options);
        // Only the insecure-TLS flag is taken from options here. It changes nothing but
        // certificate validation in the client's primary handler.
        services.AddGreyhoundClient(lifetime, options.AllowInsecureBackendTls);
        // The transport is passed separately because it also decides whether the startup hosted
        // service is added.
        services.AddMcpLogicServices(lifetime, options.Transport);
        // The operating mode decides later whether mutation tools are stripped from the registered
        // set.
        AddMcpTools(services, options.Mode);
        return services;
    }

    private static void AddTransportServices(this IServiceCollection services, GreyhoundOptions options)
    {
        if (options.Transport == ServerTransport.Http)
        {
            // Registers IHttpContextAccessor so request-bound services can reach the current HTTP
            // request.
            services.AddHttpContextAccessor();
            // Scoped, so each request scope gets its own accessor instance alongside the other
            // scoped services.
            services.AddScoped<IBackendCredentialAccessor, HttpRequestBackendCredentialAccessor>();
            // CatalogCache is registered only for HTTP, and as a singleton, so it outlives
            // individual request scopes. Under stdio it is not registered at all.
            services.AddSingleton<CatalogCache>();
        }
        else
        {
            // Built once from the registered options, so every call in the process uses the same
            // credentials.
            services.AddSingleton<IBackendCredentialAccessor>(provider =>
                new StaticBackendCredentialAccessor(provider.GetRequiredService<GreyhoundOptions>()));
        }
    }

    private static void AddGreyhoundClient(
        this IServiceCollection services,
        ServiceLifetime lifetime,
        bool allowInsecureBackendTls)
    {
        // AddHttpClient registers GreyhoundClient as a typed client, which the HTTP client factory
        // hands out transiently and whose primary handler it manages.
        var clientBuilder = services.AddHttpClient<GreyhoundClient>();
        // The handler choice is fixed at registration. With the flag set, the certificate callback
        // accepts any server certificate; otherwise default validation applies.
        clientBuilder.ConfigurePrimaryHttpMessageHandler(_ =>
            allowInsecureBackendTls
                ? new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback =
                        HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
                }
                : new HttpClientHandler());
        // Each client interface maps to a factory that resolves GreyhoundClient. Because typed
        // clients are transient, each interface registration yields its own GreyhoundClient
        // instance, kept once per process under Singleton or once per scope under Scoped.
        services.Add(new ServiceDescriptor(
            typeof(IRawReadEndpointClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(ILookupClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(ITextBlockClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(IAttachmentClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(IItemLockClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(IItemClassificationClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(IItemMetadataClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(ICommunicationClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(IDraftClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(IContactMutationClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(IItemContentClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(IItemNumberClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(IAssignmentClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(IStartupCatalogClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(ITelemetryClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(IGroupAdministrationClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(ICategoryAdministrationClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(IFilterAdministrationClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(IUserFieldAdministrationClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(ITextBlockAdministrationClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(ISignatureAdministrationClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
        services.Add(new ServiceDescriptor(
            typeof(ITemplateAdministrationClient),
            provider => provider.GetRequiredService<GreyhoundClient>(),
            lifetime));
    }

    private static void AddMcpLogicServices(
        this IServiceCollection services,
        ServiceLifetime lifetime,
        ServerTransport transport)
    {
        // Type-to-type descriptors let the container choose constructors, so every dependency of
        // these services must be registered with a lifetime the container accepts for them.
        services.Add(new ServiceDescriptor(typeof(IReadService), typeof(ReadService), lifetime));
        services.Add(new ServiceDescriptor(typeof(ILookupService), typeof(LookupService), lifetime));
        services.Add(new ServiceDescriptor(typeof(ITextBlockService), typeof(TextBlockService), lifetime));
        // Built by hand because it takes plain values from options: the download directory and a
        // flag that is true only under stdio. For example, Transport Http passes false.
        services.Add(new ServiceDescriptor(typeof(IAttachmentService), provider =>
            new AttachmentService(
                provider.GetRequiredService<IAttachmentClient>(),
                provider.GetRequiredService<GreyhoundOptions>().DownloadDirectory,
                provider.GetRequiredService<GreyhoundOptions>().Transport == ServerTransport.Stdio), lifetime));
        // Built explicitly with the lock client, its domain client, the access policy and the
        // reference catalog accessor, in that constructor order. The metadata service below
        // follows the same shape.
        services.Add(new ServiceDescriptor(typeof(ItemClassificationService), provider =>
            new ItemClassificationService(
                provider.GetRequiredService<IItemLockClient>(),
                provider.GetRequiredService<IItemClassificationClient>(),
                provider.GetRequiredService<ToolAccessPolicy>(),
                provider.GetRequiredService<ReferenceCatalogAccessor>()), lifetime));
        services.Add(new ServiceDescriptor(typeof(MetadataService), provider =>
            new MetadataService(
                provider.GetRequiredService<IItemLockClient>(),
                provider.GetRequiredService<IItemMetadataClient>(),
                provider.GetRequiredService<ToolAccessPolicy>(),
                provider.GetRequiredService<ReferenceCatalogAccessor>()), lifetime));
        // Registered as concrete types, so consumers must request these classes themselves rather
        // than an interface.
        services.Add(new ServiceDescriptor(typeof(CommunicationService), typeof(CommunicationService), lifetime));
        services.Add(new ServiceDescriptor(typeof(DraftService), typeof(DraftService), lifetime));
        services.Add(new ServiceDescriptor(typeof(ContactMutationService), typeof(ContactMutationService), lifetime));
        services.Add(new ServiceDescriptor(typeof(ItemContentService), typeof(ItemContentService), lifetime));
        services.Add(new ServiceDescriptor(typeof(ItemNumberService), typeof(ItemNumberService), lifetime));
        services.Add(new ServiceDescriptor(typeof(AssignmentService), typeof(AssignmentService), lifetime));
        // The loader is registered for both transports, even though only stdio adds the hosted
        // service below.
        services.Add(new ServiceDescriptor(typeof(StartupCatalogLoader), typeof(StartupCatalogLoader), lifetime));
        services.Add(new ServiceDescriptor(typeof(GroupAdministrationService), typeof(GroupAdministrationService), lifetime));
        services.Add(new ServiceDescriptor(typeof(CategoryAdministrationService), typeof(CategoryAdministrationService), lifetime));
        services.Add(new ServiceDescriptor(typeof(FilterAdministrationService), typeof(FilterAdministrationService), lifetime));
        services.Add(new ServiceDescriptor(typeof(UserFieldAdministrationService), typeof(UserFieldAdministrationService), lifetime));
        services.Add(new ServiceDescriptor(typeof(TextBlockAdministrationService), typeof(TextBlockAdministrationService), lifetime));
        services.Add(new ServiceDescriptor(typeof(SignatureAdministrationService), typeof(SignatureAdministrationService), lifetime));
        services.Add(new ServiceDescriptor(typeof(TemplateAdministrationService), typeof(TemplateAdministrationService), lifetime));
        services.Add(new ServiceDescriptor(typeof(LockService), typeof(LockService), lifetime));
        services.Add(new ServiceDescriptor(typeof(LicenseService), typeof(LicenseService), lifetime));
        services.Add(new ServiceDescriptor(typeof(ToolCallTelemetryService), typeof(ToolCallTelemetryService), lifetime));
        // Under stdio the credential accessor reads fixed options, so a hosted service can run at
        // startup without any request. HTTP credentials exist only within a request.
        if (transport == ServerTransport.Stdio)
        {
            services.AddHostedService<StartupCatalogHostedService>();
        }
    }

    private static void AddMcpTools(IServiceCollection services, OperatingMode mode)
    {
        // Filters, tools and option edits all hang off this one builder.
        var mcpServer = services.AddMcpServer();

        AddToolCallTelemetryFilter(mcpServer);
        AddToolExceptionFilter(mcpServer);

        AddLicenseFilters(mcpServer);
        AddArgumentFilter(mcpServer);

        RegisterCapabilityTools(mcpServer);

        ConfigureMcpServerOptions(services, mode);
    }

    /// <summary>
    /// ToolCallTelemetryFilter.Create receives the next handler and returns the wrapped one.
    /// </summary>
    private static void AddToolCallTelemetryFilter(IMcpServerBuilder mcpServer) =>
        mcpServer.WithRequestFilters(requestFilters =>
            requestFilters.AddCallToolFilter(ToolCallTelemetryFilter.Create));

    private static void AddToolExceptionFilter(IMcpServerBuilder mcpServer) =>
        mcpServer.WithRequestFilters(requestFilters =>
            requestFilters.AddCallToolFilter(next => async (context, cancellationToken) =>
            {
                try
                {
                    return await next(context, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown so the caller's abort propagates instead of being
                    // reported as a tool error.
                    throw;
                }
                catch (Exception exception)
                {
                    // Missing params or a missing name fall back to "unknown", so the payload
                    // always names a tool.
                    var tool = context.Params?.Name ?? "unknown";
                    return new CallToolResult
                    {
                        IsError = true,
                        Content =
                        [
                            new TextContentBlock
                            {
                                // Any other exception becomes an IsError result. It carries a
                                // serialized general payload with the exception message and a
                                // fixed retry hint.
                                Text = JsonSerializer.Serialize(ErrorPayloads.General(
                                    tool,
                                    exception.Message,
                                    "Review the error message and retry."))
                            }
                        ]
                    };
                }
            }));

    private static void AddLicenseFilters(IMcpServerBuilder mcpServer)
    {
        mcpServer.WithRequestFilters(requestFilters =>
        {
            requestFilters.AddListToolsFilter(next => async (context, cancellationToken) =>
            {
                // Runs the rest of the pipeline first, then trims the list it produced.
                var result = await next(context, cancellationToken);
                // Services is taken as non-null through the null-forgiving operator.
                // LicenseService is resolved from the request's services and queried on every list
                // call.
                var status = await context.Services!.GetRequiredService<LicenseService>()
                    .GetStatusAsync(cancellationToken);

                // A tool whose required license the status does not allow is dropped from the
                // advertised list.
                result.Tools = result.Tools
                    .Where(tool => status.Allows(ToolRegistry.RequiredLicense(tool.Name)))
                    .ToList();
                return result;
            });

            requestFilters.AddCallToolFilter(next => async (context, cancellationToken) =>
            {
                // Null params or a null name become an empty string before the registry lookup.
                var tool = context.Params?.Name ?? string.Empty;
                var required = ToolRegistry.RequiredLicense(tool);
                // Tools that need no license skip the status lookup entirely.
                if (required == McpLicense.None)
                {
                    return await next(context, cancellationToken);
                }

                var status = await context.Services!.GetRequiredService<LicenseService>()
                    .GetStatusAsync(cancellationToken);
                if (status.Allows(required))
                {
                    return await next(context, cancellationToken);
                }

                // Reached only when the required license is not allowed; the call is answered here
                // without invoking the tool.
                var feature = McpLicenses.FeatureName(required);
                // With no status error, the license is reported as missing. With an error, the
                // check itself failed, and that error goes into the payload.
                var payload = status.Error is null
                    ? ErrorPayloads.LicenseMissing(tool, feature)
                    : ErrorPayloads.LicenseUnavailable(tool, feature, status.Error);
                return new CallToolResult
                {
                    IsError = true,
                    Content =
                    [
                        new TextContentBlock
                        {
                            Text = JsonSerializer.Serialize(payload)
                        }
                    ]
                };
            });
        });
    }

    private static void AddArgumentFilter(IMcpServerBuilder mcpServer) =>
        mcpServer.WithRequestFilters(requestFilters =>
            requestFilters.AddCallToolFilter(next => async (context, cancellationToken) =>
            {
                // The guard receives the tool name and the argument key set, which is null when no
                // arguments were sent. A null result lets the call proceed; anything else is
                // serialized as the error payload.
                var error = ToolArgumentGuard.Check(
                    context.Params?.Name ?? string.Empty,
                    context.Params?.Arguments?.Keys);
                return error is null
                    ? await next(context, cancellationToken)
                    : new CallToolResult
                    {
                        IsError = true,
                        Content =
                        [
                            new TextContentBlock { Text = JsonSerializer.Serialize(error) }
                        ]
                    };
            }));

    private static void RegisterCapabilityTools(IMcpServerBuilder mcpServer)
    {
        // Each WithTools call registers the tool methods of one capability class.
        mcpServer.WithTools<ItemCapabilityTools>();
        mcpServer.WithTools<ContactCapabilityTools>();
        mcpServer.WithTools<LookupCapabilityTools>();
        mcpServer.WithTools<TextBlockCapabilityTools>();
        mcpServer.WithTools<AttachmentCapabilityTools>();
        mcpServer.WithTools<ClassificationCapabilityTools>();
        mcpServer.WithTools<MetadataCapabilityTools>();
        mcpServer.WithTools<CommunicationCapabilityTools>();
        mcpServer.WithTools<LockCapabilityTools>();
        mcpServer.WithTools<AdministrationCapabilityTools>();
    }

    private static void ConfigureMcpServerOptions(
        IServiceCollection services,
        OperatingMode mode) =>
        services.Configure<ModelContextProtocol.Server.McpServerOptions>(serverOptions =>
        {
            // The callback runs when McpServerOptions is built. With no collection present, the
            // three passes below run over an empty set.
            var tools = serverOptions.ToolCollection
                ?? new ModelContextProtocol.Server.McpServerPrimitiveCollection<
                    ModelContextProtocol.Server.McpServerTool>();
            // Order among these passes does not change the outcome: schemas and annotations set
            // different properties, and removal only drops whole tools.
            ApplyToolSchemas(tools);
            ApplyToolAnnotations(tools);
            // Only ReadOnly triggers removal; every other mode keeps the mutation tools.
            if (mode == OperatingMode.ReadOnly)
            {
                RemoveMutationTools(tools);
            }
        });

    /// <summary>Installs the per-tool input schemas from the schema catalog.</summary>
    private static void ApplyToolSchemas(
        IEnumerable<ModelContextProtocol.Server.McpServerTool> tools)
    {
        foreach (var tool in tools)
        {
            var protocolTool = tool.ProtocolTool;
            // Tools with no name, or with no catalog entry, keep the input schema they were
            // registered with.
            if (protocolTool?.Name is { } name
                && ToolSchemaCatalog.Schemas.TryGetValue(name, out var schema))
            {
                protocolTool.InputSchema = schema;
            }
        }
    }

    /// <summary>
    /// Applies the registry's contract annotations to the registered tools,
    /// so the registered metadata and the governance catalog see one contract.
    /// </summary>
    private static void ApplyToolAnnotations(
        IEnumerable<ModelContextProtocol.Server.McpServerTool> tools)
    {
        foreach (var tool in tools)
        {
            var protocolTool = tool.ProtocolTool;
            // Registry annotations overwrite whatever annotations the tool carried. Tools absent
            // from the registry keep theirs.
            if (protocolTool?.Name is { } name
                && ToolRegistry.TryGetContract(name, out var contract))
            {
                protocolTool.Annotations = contract.Annotations;
            }
        }
    }

    /// <summary>
    /// Removes every implemented mutation tool from the registered set so
    /// the registry, the advertised tool list, and dispatch all agree
    /// (no mutation tool is callable in read-only mode).
    /// </summary>
    private static void RemoveMutationTools(
        ModelContextProtocol.Server.McpServerPrimitiveCollection<
            ModelContextProtocol.Server.McpServerTool> tools)
    {
        // ToArray takes a snapshot, so removing from the collection does not disturb the loop's
        // enumeration.
        foreach (var tool in tools.ToArray())
        {
            // Unnamed tools are never removed, since the registry check needs a name.
            if (tool.ProtocolTool?.Name is { } name && ToolRegistry.IsMutation(name))
            {
                tools.Remove(tool);
            }
        }
    }
}
