using System.Text.Json;
using Greyhound.Mcp.Configuration;
using Greyhound.Mcp.Server;
using Greyhound.Mcp.Transport;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Greyhound.Mcp.Tests.Support;

/// <summary>
/// The program's own services, composed as its stdio start composes them (options from an
/// environment, AddGreyhoundMcp, the startup catalog loaded first), against the stand-in. Tools are
/// created from these services and called directly: behind the licence gate, which the stand-in
/// never opens over MCP.
/// </summary>
public sealed class Composition : IAsyncDisposable
{
    private readonly ServiceProvider services;

    private Composition(ServiceProvider services) => this.services = services;

    public IServiceProvider Services => services;

    /// <summary>Composes against the stand-in as erika.muster (token), with the given extra environment.</summary>
    public static async Task<Composition> StartAsync(StandIn standIn, params (string Name, string Value)[] environment)
    {
        var variables = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase)
        {
            ["GREYHOUND_HOST"] = standIn.Url,
            ["GREYHOUND_TOKEN"] = "erika-token",
            ["GREYHOUND_MCP_LOG_PATH"] = Path.Combine(Path.GetTempPath(), $"greyhound-mcp-tests-{Guid.NewGuid():N}.log"),
        };
        foreach (var (name, value) in environment) variables[name] = value;
        var options = GreyhoundOptions.FromEnvironment(variables);
        OptionsValidator.Validate(options);
        var services = new ServiceCollection().AddLogging().AddGreyhoundMcp(options).AddStdioTransport().BuildServiceProvider();
        await services.GetServices<IHostedService>().OfType<StartupCatalogHostedService>().Single().StartAsync(CancellationToken.None);
        return new Composition(services);
    }

    public T Tool<T>() => ActivatorUtilities.CreateInstance<T>(services);

    public T Service<T>() where T : notnull => services.GetRequiredService<T>();

    /// <summary>A tool result as JSON, the way the MCP server serializes it.</summary>
    public static JsonElement Json(object? result) => JsonSerializer.SerializeToElement(result);

    public ValueTask DisposeAsync() => services.DisposeAsync();
}
