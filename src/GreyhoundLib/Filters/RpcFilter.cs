/*
 * Carries filter criteria as nullable init-only properties, so any criterion left unset stays
 * null; the list properties hold reference IDs and LockData reuses the shared lock record.
 */
using System.Collections.Generic;
using Greyhound.Mcp.GreyhoundLib.Shared;

namespace Greyhound.Mcp.GreyhoundLib.Filters;

public sealed class RpcFilter
{
    public long? ID { get; init; }
    public string? Name { get; init; }
    public string? SearchFor { get; init; }
    public IReadOnlyList<long>? GroupRefs { get; init; }
    public IReadOnlyList<long>? UserRefs { get; init; }
    public IReadOnlyList<long>? TopicRefs { get; init; }
    public IReadOnlyList<long>? ColorRefs { get; init; }

    public RpcLockData? LockData { get; init; }
}
