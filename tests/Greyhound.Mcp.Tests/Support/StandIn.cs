using Greyhound.Backend;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Greyhound.Mcp.Tests.Support;

/// <summary>The backend stand-in, started in-process on a free loopback port; one per test class.</summary>
public sealed class StandIn : IAsyncLifetime
{
    private WebApplication? app;

    public string Url { get; private set; } = "";
    public Store Store => app!.Services.GetRequiredService<Store>();

    public async Task InitializeAsync()
    {
        app = StandInApp.Create(["--urls", "http://127.0.0.1:0"]);
        await app.StartAsync();
        Url = app.Urls.Single();
    }

    public async Task DisposeAsync()
    {
        await app!.StopAsync();
        await app.DisposeAsync();
    }
}
