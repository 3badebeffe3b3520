namespace Greyhound.Mcp.GreyhoundLib;

/// <summary>
/// Narrow transport capability for routing RPC calls.
/// </summary>
public interface IRpcCaller
{
    /// <summary>
    /// T is the expected result type inside the response wrapper.
    /// </summary>
    Task<RpcResponse<T>> CallAsync<T>(
        string method,
        object? arguments,
        CancellationToken cancellationToken = default);
}
