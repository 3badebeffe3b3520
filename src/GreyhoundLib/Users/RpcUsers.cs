/*
 * User records plus a client with two calls through IRpcCaller: a user list and a user-info
 * lookup. RpcUserItem holds the login, name parts and lock data. RpcUserInfo adds a formatted name
 * and two string lists of rights.
 */
using Greyhound.Mcp.GreyhoundLib.Shared;

namespace Greyhound.Mcp.GreyhoundLib.Users;

public sealed class RpcUserItem
{
    public long? ID { get; init; }
    public string? Login { get; init; }
    public string? Name { get; init; }
    public string? Firstname { get; init; }
    public string? Lastname { get; init; }
    public RpcLockData? LockData { get; init; }
}

public sealed class RpcUserInfo
{
    public long? ID { get; init; }
    public string? Username { get; init; }
    public string? FormattedName { get; init; }
    public IReadOnlyList<string>? SystemRights { get; init; }
    public IReadOnlyList<string>? PersonalRights { get; init; }
}

public sealed class RpcUsers(IRpcCaller caller)
{
    public Task<RpcResponse<IReadOnlyList<RpcUserItem>>> GetListAsync(
        bool? advancedFields = null,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<IReadOnlyList<RpcUserItem>>(
            "RpcUsers_GetList",
            new { advancedFields },
            cancellationToken);

    /// <summary>
    /// Takes no id and passes null for the arguments, so the remote side decides which user's info
    /// comes back.
    /// </summary>
    public Task<RpcResponse<RpcUserInfo>> GetUserInfoAsync(
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<RpcUserInfo>(
            "RpcUsers_GetUserInfo",
            null,
            cancellationToken);
}
