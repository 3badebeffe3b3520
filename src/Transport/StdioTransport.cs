/*
 * Registers the MCP server with a standard input/output transport and returns the service
 * collection for chaining.
 */
using ModelContextProtocol.Server;
using Microsoft.Extensions.DependencyInjection;

namespace Greyhound.Mcp.Transport;

public static class StdioTransport
{
    public static IServiceCollection AddStdioTransport(this IServiceCollection services)
        => services
            .AddMcpServer()
            .WithStdioServerTransport()
            .Services;
}
