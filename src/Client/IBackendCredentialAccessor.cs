namespace Greyhound.Mcp.Client;

/// <summary>Supplies the Authorization header value used for backend calls.</summary>
public interface IBackendCredentialAccessor
{
    /// <summary>
    /// Null means no usable credential, and callers must handle that case.
    /// </summary>
    string? AuthorizationHeaderValue { get; }
}
