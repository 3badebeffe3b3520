/*
 * Holds one group as returned by the RpcGroups get calls; every property is nullable and
 * init-only, so values left unset stay null, and the Ref properties carry IDs of related records.
 */
using System.Collections.Generic;
using Greyhound.Mcp.GreyhoundLib.Shared;

namespace Greyhound.Mcp.GreyhoundLib.Groups;

public sealed class RpcGroup
{
    public long? ID { get; init; }
    public long? ParentRef { get; init; }
    public IReadOnlyList<long>? CategoryRefs { get; init; }
    public IReadOnlyList<long>? UserRefs { get; init; }
    public string? Name { get; init; }
    public string? Description { get; init; }
    public string? Path { get; init; }
    public string? Email { get; init; }
    public bool? ForceTopic { get; init; }
    public RpcLockData? LockData { get; init; }
}
