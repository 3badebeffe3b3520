/*
 * Wraps the group remote calls. Each method builds an anonymous argument object and hands it to
 * the injected IRpcCaller, together with a fixed method name and the cancellation token. It
 * returns the caller's task without awaiting it or inspecting the response. Reads come back typed
 * as RpcGroup, while NewAsync and PutAsync take the group as a raw JsonElement and pass that JSON
 * on without mapping it onto RpcGroup. No state is kept besides the caller, so the methods may be
 * called in any order.
 */
using Greyhound.Mcp.GreyhoundLib.Shared;
using System.Text.Json;

namespace Greyhound.Mcp.GreyhoundLib.Groups;

public sealed class RpcGroups
{
    /// <summary>
    /// Transport for every call, set once in the constructor and never replaced.
    /// </summary>
    private readonly IRpcCaller _caller;

    public RpcGroups(IRpcCaller caller)
    {
        _caller = caller;
    }

    public Task<RpcResponse<IReadOnlyList<RpcGroup>>> GetListAsync(
        bool? advancedFields = null,
        CancellationToken cancellationToken = default
    )
    {
        return _caller.CallAsync<IReadOnlyList<RpcGroup>>("RpcGroups_GetList", new
        {
            AdvancedFields = advancedFields
        }, cancellationToken);
    }

    public Task<RpcResponse<IReadOnlyList<RpcGroup>>> GetCompleteListAsync(
        bool? advancedFields = null,
        CancellationToken cancellationToken = default
    )
    {
        return _caller.CallAsync<IReadOnlyList<RpcGroup>>("RpcGroups_GetCompleteList", new
        {
            AdvancedFields = advancedFields
        }, cancellationToken);
    }

    public Task<RpcResponse<RpcGroup>> GetAsync(
        long id,
        CancellationToken cancellationToken = default
    )
    {
        return _caller.CallAsync<RpcGroup>("RpcGroups_Get", new
        {
            ID = id
        }, cancellationToken);
    }

    /// <summary>
    /// Returns the new group's ID as long?, so a null Value is possible and has to be checked
    /// before the ID is used.
    /// </summary>
    public Task<RpcResponse<long?>> NewAsync(
        JsonElement group,
        CancellationToken cancellationToken = default
    )
    {
        return _caller.CallAsync<long?>("RpcGroups_New", new
        {
            Group = group
        }, cancellationToken);
    }

    public Task<RpcResponse<object>> PutAsync(
        JsonElement group,
        CancellationToken cancellationToken = default
    )
    {
        return _caller.CallAsync<object>("RpcGroups_Put", new
        {
            Group = group
        }, cancellationToken);
    }

    public Task<RpcResponse<object>> LockAsync(
        long id,
        CancellationToken cancellationToken = default
    )
    {
        return _caller.CallAsync<object>("RpcGroups_Lock", new
        {
            ID = id
        }, cancellationToken);
    }

    public Task<RpcResponse<object>> UnlockAsync(
        long id,
        CancellationToken cancellationToken = default
    )
    {
        return _caller.CallAsync<object>("RpcGroups_Unlock", new
        {
            ID = id
        }, cancellationToken);
    }

    public Task<RpcResponse<object>> DeleteAsync(
        long id,
        CancellationToken cancellationToken = default
    )
    {
        return _caller.CallAsync<object>("RpcGroups_Delete", new
        {
            ID = id
        }, cancellationToken);
    }
}
