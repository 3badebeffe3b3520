/*
 * Signature records plus a thin client that turns each operation into one named call on the
 * injected IRpcCaller, passing an anonymous argument object and getting back an RpcResponse. Reads
 * return typed RpcSignature data. New and Put take the signature as a raw JsonElement, so the
 * payload goes through without being built from RpcSignature. New yields a nullable long; Put,
 * Lock, Unlock and Delete are typed as object?.
 */
using Greyhound.Mcp.GreyhoundLib.Shared;

namespace Greyhound.Mcp.GreyhoundLib.Signatures;

public sealed class RpcSignatureGroup
{
    public long? GroupRef { get; init; }
    public int? DefaultKinds { get; init; }
}

public sealed class RpcSignature
{
    public long? ID { get; init; }
    public int? Kinds { get; init; }
    public IReadOnlyList<RpcSignatureGroup>? Groups { get; init; }
    public int? WorkSpace { get; init; }
    public string? Name { get; init; }
    public string? HtmlData { get; init; }
    public string? TextData { get; init; }
    public int? Synchronisation { get; init; }
    public RpcLockData? LockData { get; init; }
}

/// <summary>
/// The primary-constructor caller is captured once and shared by every method; nothing else is
/// stored.
/// </summary>
public sealed class RpcSignatures(IRpcCaller caller)
{
    /// <summary>
    /// The argument object always has an advancedFields member, even when that member is left null.
    /// </summary>
    public Task<RpcResponse<IReadOnlyList<RpcSignature>>> GetListAsync(
        bool? advancedFields = null,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<IReadOnlyList<RpcSignature>>(
            "RpcSignatures_GetList",
            new { advancedFields },
            cancellationToken);

    public Task<RpcResponse<RpcSignature>> GetAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<RpcSignature>(
            "RpcSignatures_Get", new { id }, cancellationToken);

    /// <summary>
    /// Anonymous-type member names come from the variable names, so renaming signature here renames
    /// the argument member.
    /// </summary>
    public Task<RpcResponse<long?>> NewAsync(
        System.Text.Json.JsonElement signature,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<long?>(
            "RpcSignatures_New", new { signature }, cancellationToken);

    public Task<RpcResponse<object?>> PutAsync(
        System.Text.Json.JsonElement signature,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcSignatures_Put", new { signature }, cancellationToken);

    public Task<RpcResponse<object?>> LockAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcSignatures_Lock", new { id }, cancellationToken);

    public Task<RpcResponse<object?>> UnlockAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcSignatures_Unlock", new { id }, cancellationToken);

    public Task<RpcResponse<object?>> DeleteAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcSignatures_Delete", new { id }, cancellationToken);
}
