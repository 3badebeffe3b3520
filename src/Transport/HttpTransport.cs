using ModelContextProtocol.AspNetCore;
using Microsoft.Extensions.DependencyInjection;

namespace Greyhound.Mcp.Transport;

/// <summary>
/// Maps ModelContextProtocol streamable HTTP transport onto the /mcp path.
/// </summary>
public static class HttpTransport
{
    /// <summary>
    /// Both middlewares compare against their own "/mcp" literal, so changing this path means
    /// changing them too.
    /// </summary>
    public const string McpPath = "/mcp";

    public static IServiceCollection AddHttpMcpTransport(this IServiceCollection services)
        => services
            .AddMcpServer()
            .WithHttpTransport(static options =>
            {
                // Each request is handled on its own, without a server-side session.
                options.Stateless = true;
            })
            .Services;
}
