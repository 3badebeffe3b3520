/*
 * Options are read and validated first, so a bad setting ends the process with exit code 1 and its
 * message on stderr, before any host or log file exists. With the stdio transport a generic host
 * runs the MCP services until shutdown. Otherwise a web application binds Kestrel to the parsed
 * address and port, adds the two middlewares and maps the MCP endpoint. Both paths route logging
 * through UseFileLog before their host is built.
 */
using System.Security.Cryptography.X509Certificates;
using Greyhound.Mcp.Configuration;
using Greyhound.Mcp.Logging;
using Greyhound.Mcp.Server;
using Greyhound.Mcp.Transport;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace Greyhound.Mcp;

/// <summary>
/// The start: options from the environment, the NDJSON file log (nothing on stdout), the MCP
/// composition, then stdio (default) or HTTP at /mcp.
/// </summary>
public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        GreyhoundOptions options;
        try
        {
            options = GreyhoundOptions.FromEnvironment();
            OptionsValidator.Validate(options);
        }
        catch (OptionsValidationException exception)
        {
            await Console.Error.WriteLineAsync(exception.Message);
            return 1;
        }

        if (options.Transport == ServerTransport.Stdio)
        {
            var builder = Host.CreateApplicationBuilder(args);
            UseFileLog(builder.Logging, options);
            builder.Services.AddGreyhoundMcp(options).AddStdioTransport();
            await builder.Build().RunAsync();
            return 0;
        }

        var web = WebApplication.CreateBuilder(args);
        UseFileLog(web.Logging, options);
        var bindAddress = BindAddressParser.Parse(options.BindAddress);
        web.WebHost.ConfigureKestrel(kestrel =>
        {
            // HTTPS whenever the PEM pair is set; the validator allows plain HTTP only with the insecure flag.
            void Configure(ListenOptions listen)
            {
                if (!string.IsNullOrWhiteSpace(options.TlsCertificatePath))
                    listen.UseHttps(X509Certificate2.CreateFromPemFile(options.TlsCertificatePath, options.TlsKeyPath));
            }

            // A null from BindAddressParser.Parse means no specific address, so Kestrel listens on
            // every interface at the configured port.
            if (bindAddress is null) kestrel.ListenAnyIP(options.Port, Configure);
            else kestrel.Listen(bindAddress, options.Port, Configure);
        });
        web.Services.AddGreyhoundMcp(options).AddHttpMcpTransport();
        var app = web.Build();
        // Logged only after Build, because app.Logger exists only on the built application.
        StartupLog.HttpBinding(app.Logger, BindAddressParser.Describe(bindAddress), options.Port);
        // Middlewares run in registration order ahead of the mapped endpoint, so every /mcp
        // request passes authentication before catalog population.
        app.UseMiddleware<HttpAuthenticationMiddleware>();
        app.UseMiddleware<CatalogPopulationMiddleware>();
        app.MapMcp(HttpTransport.McpPath);
        await app.RunAsync();
        return 0;
    }

    private static void UseFileLog(ILoggingBuilder logging, GreyhoundOptions options)
    {
        // ClearProviders removes the builder's default providers, including the console logger.
        // The file provider added below is then the only sink.
        logging.ClearProviders();
        logging.SetMinimumLevel(options.MinimumLogLevel);
        logging.AddProvider(new FileLoggerProvider(options.LogPath, options.MinimumLogLevel));
    }
}
