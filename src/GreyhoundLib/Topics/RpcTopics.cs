/*
 * Topic records plus a client that issues one RpcTopics_ call per operation through IRpcCaller.
 * Each topic carries a ParentRef, a Path string, category references and lock data. Writes come in
 * two forms: New accepts either a typed RpcTopic or a raw JsonElement, while Put takes only a
 * JsonElement.
 */
using Greyhound.Mcp.GreyhoundLib.Shared;

namespace Greyhound.Mcp.GreyhoundLib.Topics;

public sealed class RpcTopic
{
    public long? ID { get; init; }
    public long? ParentRef { get; init; }
    public IReadOnlyList<long>? CategoryRefs { get; init; }
    public string? Name { get; init; }
    public string? Description { get; init; }
    public string? Path { get; init; }
    public RpcLockData? LockData { get; init; }
}

public sealed class RpcTopics(IRpcCaller caller)
{
    /// <summary>
    /// id is optional; with no argument the call still sends an id member set to null.
    /// </summary>
    public Task<RpcResponse<RpcTopic>> GetAsync(
        long? id = null,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<RpcTopic>(
            "RpcTopics_Get", new { id }, cancellationToken);

    public Task<RpcResponse<IReadOnlyList<RpcTopic>>> GetListAsync(
        bool? advancedFields = null,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<IReadOnlyList<RpcTopic>>(
            "RpcTopics_GetList",
            new { advancedFields },
            cancellationToken);

    /// <summary>
    /// Same argument shape as GetList; only the remote name differs.
    /// </summary>
    public Task<RpcResponse<IReadOnlyList<RpcTopic>>> GetCompleteListAsync(
        bool? advancedFields = null,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<IReadOnlyList<RpcTopic>>(
            "RpcTopics_GetCompleteList",
            new { advancedFields },
            cancellationToken);

    /// <summary>
    /// Typed overload. Because topic defaults to null, NewAsync() with no arguments resolves here
    /// and sends topic as null.
    /// </summary>
    public Task<RpcResponse<long?>> NewAsync(
        RpcTopic? topic = null,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<long?>(
            "RpcTopics_New", new { topic }, cancellationToken);

    /// <summary>
    /// Raw-JSON overload, with the same remote name and member name topic; the payload is passed as
    /// a JsonElement.
    /// </summary>
    public Task<RpcResponse<long?>> NewAsync(
        System.Text.Json.JsonElement topic,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<long?>(
            "RpcTopics_New", new { topic }, cancellationToken);

    public Task<RpcResponse<object?>> PutAsync(
        System.Text.Json.JsonElement topic,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcTopics_Put", new { topic }, cancellationToken);

    /// <summary>
    /// Lock, Unlock and Delete each send only the required id.
    /// </summary>
    public Task<RpcResponse<object?>> LockAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcTopics_Lock", new { id }, cancellationToken);

    public Task<RpcResponse<object?>> UnlockAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcTopics_Unlock", new { id }, cancellationToken);

    public Task<RpcResponse<object?>> DeleteAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcTopics_Delete", new { id }, cancellationToken);
}
