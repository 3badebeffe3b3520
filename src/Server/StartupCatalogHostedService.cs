/*
 * Runs the startup catalog load as a hosted-service start step, so a failed load fails host
 * startup. Any exception, including cancellation, is rethrown as InvalidOperationException with
 * the original kept as InnerException.
 */
using Greyhound.Mcp.Services;
using Microsoft.Extensions.Hosting;

namespace Greyhound.Mcp.Server;

public sealed class StartupCatalogHostedService : IHostedService
{
    private readonly StartupCatalogLoader loader;

    public StartupCatalogHostedService(StartupCatalogLoader loader)
    {
        this.loader = loader;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        try
        {
            await loader.LoadAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException(
                "GREYHOUND startup catalog could not be loaded. The server will not start.",
                ex);
        }
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
