/*
 * Lock state and holder, embedded in several record types as LockData.
 */
namespace Greyhound.Mcp.GreyhoundLib.Shared;

public sealed class RpcLockData
{
    public int? LockState { get; init; }
    public long? UserRef { get; init; }
    public string? UserName { get; init; }
}
