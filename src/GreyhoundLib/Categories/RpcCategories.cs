/*
 * Holds the category record shape and a wrapper whose one method asks the backend for the category
 * list over the shared RPC caller.
 */
using System.Text.Json;
using Greyhound.Mcp.GreyhoundLib.Shared;

namespace Greyhound.Mcp.GreyhoundLib.Categories;

/// <summary>
/// Every member is nullable and init-only, so a record deserialised without some fields keeps them
/// null.
/// </summary>
public sealed class RpcCategory {
    public long? ID { get; init; }
    public string? Name { get; init; }
    public IReadOnlyList<long>? GroupRefs { get; init; }
    public IReadOnlyList<long>? UserRefs { get; init; }
    public IReadOnlyList<long>? TopicRefs { get; init; }
    public IReadOnlyList<long>? ColorRefs { get; init; }
    public IReadOnlyList<long>? TextBlockRefs { get; init; }
    public RpcLockData? LockData { get; init; }
}

public sealed class RpcCategories {
    private IRpcCaller rpcCaller;
    public RpcCategories(IRpcCaller caller) {
        rpcCaller = caller;
    }
    public Task<RpcResponse<IReadOnlyList<RpcCategory>>> GetListAsync(bool? advancedFields = null, CancellationToken cancellationToken = default) {
        // The flag goes out in an anonymous object even when it is null, next to the method name
        // string.
        return rpcCaller.CallAsync<IReadOnlyList<RpcCategory>>("RpcCategories_GetList", new { advancedFields }, cancellationToken);
    }
}
