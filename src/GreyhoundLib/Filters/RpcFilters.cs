/*
 * Wraps the backend filter methods over the shared RPC caller. It reads filters as a complete list
 * or one by id, creates and updates them from raw JSON, and locks, unlocks, deletes and reorders
 * them by id.
 */
using System.Text.Json;

namespace Greyhound.Mcp.GreyhoundLib.Filters;

public sealed class RpcFilters {
    private IRpcCaller rpcCaller;
    public RpcFilters(IRpcCaller caller) {
        rpcCaller = caller;
    }
    public Task<RpcResponse<IReadOnlyList<RpcFilter>>> GetCompleteListAsync(bool? advancedFields = null, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<IReadOnlyList<RpcFilter>>("RpcFilters_GetCompleteList", new { advancedFields }, cancellationToken);
    }
    /// <summary>
    /// Unlike the colour lookup, the id here is required, not nullable.
    /// </summary>
    public Task<RpcResponse<RpcFilter>> GetAsync(long id, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<RpcFilter>("RpcFilters_Get", new { id }, cancellationToken);
    }
    /// <summary>
    /// The filter is sent as an untyped JsonElement, so its shape is whatever the caller builds,
    /// and the new id comes back as long?.
    /// </summary>
    public Task<RpcResponse<long?>> NewAsync(JsonElement filter, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<long?>("RpcFilters_New", new { filter }, cancellationToken);
    }
    /// <summary>
    /// Put returns object?, so the caller gets no typed result from an update.
    /// </summary>
    public Task<RpcResponse<object?>> PutAsync(JsonElement filter, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<object?>("RpcFilters_Put", new { filter }, cancellationToken);
    }
    /// <summary>
    /// Lock, Unlock and Delete each send the id as their only argument.
    /// </summary>
    public Task<RpcResponse<object?>> LockAsync(long id, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<object?>("RpcFilters_Lock", new { id }, cancellationToken);
    }
    public Task<RpcResponse<object?>> UnlockAsync(long id, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<object?>("RpcFilters_Unlock", new { id }, cancellationToken);
    }
    public Task<RpcResponse<object?>> DeleteAsync(long id, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<object?>("RpcFilters_Delete", new { id }, cancellationToken);
    }
    /// <summary>
    /// Sends both the filter id and its new order value in one call.
    /// </summary>
    public Task<RpcResponse<object?>> SetOrderAsync(long id, long order, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<object?>("RpcFilters_SetOrder", new { id, order }, cancellationToken);
    }
}
