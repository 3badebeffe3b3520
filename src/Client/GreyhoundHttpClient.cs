using System.Net;
using System.Text;
using System.Text.Json;
using Greyhound.Mcp.GreyhoundLib;

namespace Greyhound.Mcp.Client;

/// <summary>
/// The one transport behind every Rpc* wrapper and the downloader. An RPC call is a POST to
/// {BaseUrl}/json/{method} whose body is the argument object, serialized with no naming policy and
/// with nulls written; the answer is the bare result. A non-2xx answer throws an
/// HttpRequestException that carries the backend's message and status code.
/// </summary>
public sealed class GreyhoundHttpClient : IRpcCaller, IDisposable
{
    private static readonly JsonSerializerOptions ResultOptions = new() { PropertyNameCaseInsensitive = true };
    private readonly HttpClient httpClient;
    private readonly GreyhoundHttpClientOptions options;
    private readonly Func<string?> authorizationHeader;
    private readonly Action invalidateCatalog;

    public GreyhoundHttpClient(HttpClient httpClient, GreyhoundHttpClientOptions options, Func<string?> authorizationHeader, Action invalidateCatalog)
    {
        this.httpClient = httpClient;
        this.options = options;
        this.authorizationHeader = authorizationHeader;
        this.invalidateCatalog = invalidateCatalog;
    }

    public async Task<RpcResponse<T>> CallAsync<T>(string method, object? arguments, CancellationToken cancellationToken = default)
    {
        using var request = NewRequest(HttpMethod.Post, $"json/{method}");
        request.Content = new StringContent(arguments is null ? "{}" : JsonSerializer.Serialize(arguments), Encoding.UTF8, "application/json");
        using var response = await SendAsync(request, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        // An empty body reads as null; the typed value is only built when a caller asks for it.
        var raw = string.IsNullOrWhiteSpace(body) ? JsonSerializer.SerializeToElement<object?>(null) : JsonDocument.Parse(body).RootElement.Clone();
        return new RpcResponse<T>(() => raw.Deserialize<T>(ResultOptions)!, raw);
    }

    public async Task<GreyhoundDownload> DownloadAsync(string relativeUrl, CancellationToken cancellationToken)
    {
        using var request = NewRequest(HttpMethod.Get, relativeUrl);
        using var response = await SendAsync(request, cancellationToken);
        var disposition = response.Content.Headers.ContentDisposition;
        return new GreyhoundDownload(
            await response.Content.ReadAsByteArrayAsync(cancellationToken),
            disposition?.FileNameStar ?? disposition?.FileName,
            response.Content.Headers.ContentType?.MediaType);
    }

    public void Dispose()
    {
        httpClient.Dispose();
    }

    /// <summary>
    /// Paths are joined to the base URL by string, with or without their leading slash. The
    /// Authorization header is read per request and left out when it is blank.
    /// </summary>
    private HttpRequestMessage NewRequest(HttpMethod method, string relativeUrl)
    {
        var request = new HttpRequestMessage(method, $"{options.BaseUrl.TrimEnd('/')}/{relativeUrl.TrimStart('/')}");
        var authorization = authorizationHeader() ?? options.Authorization;
        if (!string.IsNullOrWhiteSpace(authorization))
            request.Headers.TryAddWithoutValidation("Authorization", authorization);
        return request;
    }

    private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var response = await httpClient.SendAsync(request, cancellationToken);
        if (response.IsSuccessStatusCode)
            return response;
        using (response)
        {
            // A rejected credential makes its cached catalog stale, so it is evicted first.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                invalidateCatalog();
            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            throw new HttpRequestException(ErrorMessage(body) ?? $"GREYHOUND answered {(int)response.StatusCode} {response.ReasonPhrase}.", null, response.StatusCode);
        }
    }

    private static string? ErrorMessage(string body)
    {
        try
        {
            using var document = JsonDocument.Parse(body);
            return document.RootElement.ValueKind == JsonValueKind.Object && document.RootElement.TryGetProperty("message", out var message)
                ? message.GetString()
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
