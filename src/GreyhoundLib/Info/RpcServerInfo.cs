/*
 * Holds the server details from RpcInfo.GetServerInfoAsync; OnlineSince and ServerTime are bare
 * long values and Edition a bare int, with no unit or meaning fixed here.
 */
namespace Greyhound.Mcp.GreyhoundLib.Info;

public sealed class RpcServerInfo
{
    public long? OnlineSince { get; init; }
    public long? ServerTime { get; init; }
    public string? Version { get; init; }
    public string? Hostname { get; init; }
    public int? Edition { get; init; }
    public string? PublicHost { get; init; }
    public string? PublicUrl { get; init; }
    public IReadOnlyList<string>? Features { get; init; }
}
