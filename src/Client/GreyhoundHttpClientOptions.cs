/*
 * Holds the backend base URL and an optional Authorization header value.
 */
namespace Greyhound.Mcp.Client;

public sealed record GreyhoundHttpClientOptions(string BaseUrl, string? Authorization = null);
