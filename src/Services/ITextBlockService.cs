using System.Text.Json;
using Greyhound.Mcp.Client;

namespace Greyhound.Mcp.Services;

/// <summary>
/// The overload taking variables and an item id has a default body, so implementers need only the
/// two plain methods.
/// </summary>
public interface ITextBlockService
{
    Task<object> ListTextBlocksAsync(string? query = null, int limit = 25, CancellationToken cancellationToken = default);
    Task<object> GetTextBlockAsync(string id, CancellationToken cancellationToken = default);
    // Default: ignores variables and item context and falls back to the plain lookup.
    Task<object> GetTextBlockAsync(string id, IReadOnlyDictionary<string, string> variables, long? itemId, CancellationToken cancellationToken = default)
        => GetTextBlockAsync(id, cancellationToken);
}
