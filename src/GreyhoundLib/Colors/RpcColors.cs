/*
 * Holds the colour record shape and a wrapper that maps each operation onto a named backend method
 * through the shared RPC caller. Reads return records or lists. Writes return a new id or an
 * untyped result, and locking, unlocking and deleting work by id.
 */
using System.Text.Json;
using Greyhound.Mcp.GreyhoundLib.Shared;

namespace Greyhound.Mcp.GreyhoundLib.Colors;

/// <summary>
/// Code is an int and sits apart from ID, so a colour has both a record id and a separate numeric
/// code.
/// </summary>
public sealed class RpcColor {
    public long? ID { get; init; }
    public IReadOnlyList<long>? CategoryRefs { get; init; }
    public int? Code { get; init; }
    public string? Name { get; init; }
    public string? Description { get; init; }
    public RpcLockData? LockData { get; init; }
}

public sealed class RpcColors {
    private IRpcCaller rpcCaller;
    public RpcColors(IRpcCaller caller) {
        rpcCaller = caller;
    }
    /// <summary>
    /// The id is optional here, so a call may go out with a null id.
    /// </summary>
    public Task<RpcResponse<RpcColor>> GetAsync(long? id = null, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<RpcColor>("RpcColors_Get", new { id }, cancellationToken);
    }
    public Task<RpcResponse<IReadOnlyList<RpcColor>>> GetListAsync(bool? advancedFields = null, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<IReadOnlyList<RpcColor>>("RpcColors_GetList", new { advancedFields }, cancellationToken);
    }
    /// <summary>
    /// This is a separate backend method from GetList, sent with the same advancedFields argument.
    /// </summary>
    public Task<RpcResponse<IReadOnlyList<RpcColor>>> GetCompleteListAsync(bool? advancedFields = null, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<IReadOnlyList<RpcColor>>("RpcColors_GetCompleteList", new { advancedFields }, cancellationToken);
    }
    /// <summary>
    /// Both NewAsync overloads call RpcColors_New: this one sends a typed record, while the other
    /// sends raw JSON, so fields outside RpcColor can still be sent.
    /// </summary>
    public Task<RpcResponse<long?>> NewAsync(RpcColor? color = null, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<long?>("RpcColors_New", new { color }, cancellationToken);
    }
    public Task<RpcResponse<long?>> NewAsync(JsonElement color, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<long?>("RpcColors_New", new { color }, cancellationToken);
    }
    /// <summary>
    /// Updates accept only raw JSON, and the result is left untyped as object?.
    /// </summary>
    public Task<RpcResponse<object?>> PutAsync(JsonElement color, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<object?>("RpcColors_Put", new { color }, cancellationToken);
    }
    /// <summary>
    /// Lock and Unlock are separate calls that take only the id.
    /// </summary>
    public Task<RpcResponse<object?>> LockAsync(long id, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<object?>("RpcColors_Lock", new { id }, cancellationToken);
    }
    public Task<RpcResponse<object?>> UnlockAsync(long id, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<object?>("RpcColors_Unlock", new { id }, cancellationToken);
    }
    public Task<RpcResponse<object?>> DeleteAsync(long id, CancellationToken cancellationToken = default) {
        return rpcCaller.CallAsync<object?>("RpcColors_Delete", new { id }, cancellationToken);
    }
}
