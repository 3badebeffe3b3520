/*
 * User-field definitions plus a client that maps each operation to one RpcUserFields_ call through
 * IRpcCaller. A definition pairs a name and description with integer DataType and Visible values
 * and lock data. New and Put take the definition as a raw JsonElement.
 */
using Greyhound.Mcp.GreyhoundLib.Shared;

namespace Greyhound.Mcp.GreyhoundLib.UserFields;

public sealed class RpcUserField
{
    public long? ID { get; init; }
    public string? Name { get; init; }
    public string? Description { get; init; }
    public int? DataType { get; init; }
    public int? Visible { get; init; }
    public RpcLockData? LockData { get; init; }
}

public sealed class RpcUserFields(IRpcCaller caller)
{
    /// <summary>
    /// The parameterless overload passes null for the arguments, so the call carries no
    /// advancedFields member at all.
    /// </summary>
    public Task<RpcResponse<IReadOnlyList<RpcUserField>>> GetListAsync(
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<IReadOnlyList<RpcUserField>>(
            "RpcUserFields_GetList", null, cancellationToken);

    /// <summary>
    /// advancedFields is a plain bool here, so this overload always supplies true or false.
    /// GetListAsync() with no arguments resolves to the overload above.
    /// </summary>
    public Task<RpcResponse<IReadOnlyList<RpcUserField>>> GetListAsync(
        bool advancedFields,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<IReadOnlyList<RpcUserField>>(
            "RpcUserFields_GetList",
            new { advancedFields },
            cancellationToken);

    public Task<RpcResponse<RpcUserField>> GetAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<RpcUserField>(
            "RpcUserFields_Get", new { id }, cancellationToken);

    /// <summary>
    /// The result is typed as a nullable long; Put, Lock, Unlock and Delete are typed as object?.
    /// </summary>
    public Task<RpcResponse<long?>> NewAsync(
        System.Text.Json.JsonElement userField,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<long?>(
            "RpcUserFields_New", new { userField }, cancellationToken);

    public Task<RpcResponse<object?>> PutAsync(
        System.Text.Json.JsonElement userField,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcUserFields_Put", new { userField }, cancellationToken);

    /// <summary>
    /// Lock, Unlock and Delete send only id, taken from the required long parameter.
    /// </summary>
    public Task<RpcResponse<object?>> LockAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcUserFields_Lock", new { id }, cancellationToken);

    public Task<RpcResponse<object?>> UnlockAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcUserFields_Unlock", new { id }, cancellationToken);

    public Task<RpcResponse<object?>> DeleteAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcUserFields_Delete", new { id }, cancellationToken);
}
