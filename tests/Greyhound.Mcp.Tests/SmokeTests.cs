using Greyhound.Mcp.Tests.Support;
using Greyhound.Mcp.Tools.Lookups;

namespace Greyhound.Mcp.Tests;

public sealed class SmokeTests(StandIn standIn) : IClassFixture<StandIn>
{
    [Fact]
    public async Task Composition_reaches_the_stand_in()
    {
        await using var composition = await Composition.StartAsync(standIn);
        var users = Composition.Json(await composition.Tool<LookupCapabilityTools>().ListUsers());
        Assert.Contains("erika.muster", users.GetRawText());
        var info = Composition.Json(await composition.Tool<LookupCapabilityTools>().GetServerInfo());
        Assert.Contains("stand-in", info.GetRawText());
    }
}
