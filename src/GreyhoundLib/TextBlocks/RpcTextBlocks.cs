/*
 * Text-block records plus a client that maps each operation to one RpcTextBlocks_ call through
 * IRpcCaller. Blocks carry subject, text, HTML and a list of RpcVariableItem name/data pairs.
 * GetWithVariables sends such a list, along with an optional item reference, next to the block id.
 * New and Put pass the block as a raw JsonElement.
 */
using Greyhound.Mcp.GreyhoundLib.Items;
using Greyhound.Mcp.GreyhoundLib.Shared;

namespace Greyhound.Mcp.GreyhoundLib.TextBlocks;

public sealed class RpcTextBlock
{
    public long? ID { get; init; }
    public long? ParentRef { get; init; }
    public string? Name { get; init; }
    public string? Path { get; init; }
    public string? Subject { get; init; }
    public string? Text { get; init; }
    public string? Html { get; init; }
    public IReadOnlyList<RpcVariableItem>? Variables { get; init; }
}

public sealed class RpcTextBlocks(IRpcCaller caller)
{
    public Task<RpcResponse<IReadOnlyList<RpcTextBlock>>> GetCompleteListAsync(
        bool? advancedFields = null,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<IReadOnlyList<RpcTextBlock>>(
            "RpcTextBlocks_GetCompleteList",
            new { advancedFields },
            cancellationToken);

    /// <summary>
    /// markAsUsed is required here. In GetWithVariables it is optional and may be sent as null.
    /// </summary>
    public Task<RpcResponse<RpcTextBlock>> GetAsync(
        long id,
        bool markAsUsed,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<RpcTextBlock>(
            "RpcTextBlocks_Get", new { id, markAsUsed }, cancellationToken);

    public Task<RpcResponse<long?>> NewAsync(
        System.Text.Json.JsonElement textBlock,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<long?>(
            "RpcTextBlocks_New", new { textBlock }, cancellationToken);

    public Task<RpcResponse<object?>> PutAsync(
        System.Text.Json.JsonElement textBlock,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcTextBlocks_Put", new { textBlock }, cancellationToken);

    public Task<RpcResponse<object?>> LockAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcTextBlocks_Lock", new { id }, cancellationToken);

    public Task<RpcResponse<object?>> UnlockAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcTextBlocks_Unlock", new { id }, cancellationToken);

    public Task<RpcResponse<object?>> DeleteAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcTextBlocks_Delete", new { id }, cancellationToken);

    /// <summary>
    /// Numeric-id overload. Every parameter is optional, so a call with no arguments resolves here
    /// and sends id as null.
    /// </summary>
    public Task<RpcResponse<RpcTextBlock>> GetWithVariablesAsync(
        long? id = null,
        bool? markAsUsed = null,
        IReadOnlyList<RpcVariableItem>? variables = null,
        long? itemRef = null,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<RpcTextBlock>(
            "RpcTextBlocks_GetWithVariables",
            new { id, markAsUsed, variables, itemRef },
            cancellationToken);

    /// <summary>
    /// String-id overload. Both overloads send the same remote name and the same member name, id,
    /// and differ only in the type of id. Here a string id must be supplied, so this overload is
    /// picked only when one is passed.
    /// </summary>
    public Task<RpcResponse<RpcTextBlock>> GetWithVariablesAsync(
        string id,
        bool? markAsUsed = null,
        IReadOnlyList<RpcVariableItem>? variables = null,
        long? itemRef = null,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<RpcTextBlock>(
            "RpcTextBlocks_GetWithVariables",
            new { id, markAsUsed, variables, itemRef },
            cancellationToken);
}
