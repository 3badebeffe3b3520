/*
 * Declares a source-generated Information-level message logging the HTTP server's bind address and
 * port.
 */
using Microsoft.Extensions.Logging;

namespace Greyhound.Mcp.Logging;

/// <summary>Source-generated startup log entries.</summary>
internal static partial class StartupLog
{
    [LoggerMessage(Level = LogLevel.Information, Message = "Greyhound MCP HTTP server binding to {BindAddress}:{Port}.")]
    public static partial void HttpBinding(ILogger logger, string bindAddress, int port);
}
