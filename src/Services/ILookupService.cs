/*
 * Service contract for reference data and server and MCP information; every method is
 * asynchronous, cancellable and returns an untyped object.
 */
namespace Greyhound.Mcp.Services;

/// <summary>
/// Reference-data contract — groups, users, colors, topics, user fields, the
/// currently authenticated user.
/// </summary>
public interface ILookupService
{
    Task<object> ListTopicsAsync(CancellationToken cancellationToken = default);
    Task<object> ListGroupsAsync(CancellationToken cancellationToken = default);
    Task<object> ListUsersAsync(CancellationToken cancellationToken = default);
    Task<object> GetCurrentUserAsync(CancellationToken cancellationToken = default);
    Task<object> ListColorsAsync(CancellationToken cancellationToken = default);
    Task<object> ListUserFieldsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// The only method here with an argument: the filter name to find.
    /// </summary>
    Task<object> LookupFilterAsync(string name, CancellationToken cancellationToken = default);
    Task<object> GetServerInfoAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Kept apart from GetServerInfoAsync; both take only a cancellation token.
    /// </summary>
    Task<object> GetMcpInfoAsync(CancellationToken cancellationToken = default);
}
