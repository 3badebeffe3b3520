/*
 * One telemetry entry that RpcInfo.PutTelemetryDataAsync sends in its List; each entry can carry
 * both a Count and a Value.
 */
namespace Greyhound.Mcp.GreyhoundLib.Info;

public sealed class RpcTelemetryData
{
    public string? Key { get; init; }
    public string? Platform { get; init; }
    public string? Source { get; init; }
    public string? Context { get; init; }
    public string? Provider { get; init; }
    public long? Count { get; init; }
    public double? Value { get; init; }
}
