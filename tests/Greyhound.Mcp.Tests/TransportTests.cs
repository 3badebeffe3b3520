/*
 * Tests GreyhoundHttpClient and GreyhoundDownloads against an in-process ASP.NET Core listener on
 * a random loopback port. Every POST to /json/{method} is recorded in seen as method,
 * Authorization header and body. The method name picks the reply: empty text, a 401 or 404 error
 * body, or a one-element JSON array. A GET to the render download returns fixed bytes with a file
 * name header. Each test builds a transport with its own authorization callback and evict
 * callback, then checks what the listener saw or what the client returned.
 */
using System.Net;
using System.Text.Json;
using Greyhound.Mcp.Client;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Greyhound.Mcp.Tests;

/// <summary>The RPC and download transport against a small local listener that records what it gets.</summary>
public sealed class TransportTests : IAsyncLifetime
{
    /// <summary>
    /// Assigned in InitializeAsync, which xUnit runs before each test, and disposed in
    /// DisposeAsync.
    /// </summary>
    private WebApplication listener = null!;
    /// <summary>
    /// Filled by the POST handler in the order requests arrive.
    /// </summary>
    private readonly List<string> seen = [];

    public async Task InitializeAsync()
    {
        // Port 0 lets the system choose a port; listener.Urls gives the real address once started.
        listener = WebApplication.CreateBuilder(["--urls", "http://127.0.0.1:0"]).Build();
        listener.MapPost("/json/{method}", async (string method, HttpContext context) =>
        {
            var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            seen.Add($"{method} {context.Request.Headers.Authorization} {body}");
            return method switch
            {
                "Empty" => Results.Text(""),
                "Denied" => Results.Json(new { error = "unauthorized", message = "Missing or invalid credentials." }, statusCode: 401),
                "Missing" => Results.Json(new { error = "not_found", message = "Item 7 does not exist." }, statusCode: 404),
                _ => Results.Text("[{\"ID\":7,\"Created\":1700000000}]", "application/json"),
            };
        });
        listener.MapGet("/rest/v1/download/ItemsRender", (HttpContext context) =>
        {
            context.Response.Headers.ContentDisposition = "attachment; filename=\"item 7.pdf\"";
            return Results.Bytes([37, 80, 68, 70], "application/pdf");
        });
        await listener.StartAsync();
    }

    public async Task DisposeAsync() => await listener.DisposeAsync();

    /// <summary>
    /// The authorization value is supplied by a callback, and evict defaults to doing nothing.
    /// </summary>
    private GreyhoundHttpClient Transport(string? authorization, Action? evict = null) =>
        new(new HttpClient(), new GreyhoundHttpClientOptions(listener.Urls.Single()), () => authorization, evict ?? (() => { }));

    [Fact]
    public async Task Call_posts_the_arguments_verbatim_and_returns_the_bare_result()
    {
        using var transport = Transport("Bearer t");
        var response = await transport.CallAsync<object>("RpcItems_SetUser", new Dictionary<string, object?> { ["ID"] = 7L, ["IDs"] = null });
        var none = await transport.CallAsync<object>("Empty", null);
        using var anonymous = Transport("  ");
        await anonymous.CallAsync<object>("RpcUsers_GetUserInfo", new { AdvancedFields = (bool?)null });

        // A null argument is sent as an empty object, null properties are kept as JSON null, and a
        // blank authorization adds no header, which leaves an empty slot in the recorded line.
        Assert.Equal(["RpcItems_SetUser Bearer t {\"ID\":7,\"IDs\":null}", "Empty Bearer t {}", "RpcUsers_GetUserInfo  {\"AdvancedFields\":null}"], seen);
        Assert.Equal(JsonValueKind.Array, response.Raw.ValueKind);
        // An empty response body becomes a JSON null Raw value.
        Assert.Equal(JsonValueKind.Null, none.Raw.ValueKind);
    }

    [Fact]
    public async Task Typed_value_is_built_only_when_read()
    {
        using var transport = Transport("Bearer t");
        var response = await transport.CallAsync<IReadOnlyList<Greyhound.Mcp.GreyhoundLib.Items.RpcListItem>>("List", null);
        Assert.Equal(7, response.Raw[0].GetProperty("ID").GetInt64());
        // Raw is readable even though the JSON does not fit the typed shape; the mismatch throws
        // JsonException only when Value is read.
        Assert.Throws<JsonException>(() => response.Value);
    }

    [Fact]
    public async Task Failures_throw_with_the_backends_message_and_a_401_evicts_the_catalog_first()
    {
        var evicted = 0;
        using var transport = Transport("Bearer t", () => evicted++);
        var missing = await Assert.ThrowsAsync<HttpRequestException>(() => transport.CallAsync<object>("Missing", null));
        // A 404 throws with the backend's message and leaves the evict callback uncalled.
        Assert.Equal((HttpStatusCode.NotFound, "Item 7 does not exist.", 0), (missing.StatusCode!.Value, missing.Message, evicted));
        var denied = await Assert.ThrowsAsync<HttpRequestException>(() => transport.CallAsync<object>("Denied", null));
        // A 401 calls the evict callback exactly once before throwing.
        Assert.Equal((HttpStatusCode.Unauthorized, 1), (denied.StatusCode!.Value, evicted));
    }

    [Fact]
    public async Task Download_joins_a_path_without_leading_slash_and_reads_name_and_type()
    {
        using var transport = Transport("Bearer t");
        // Only the status and body of the download are served here; the file name and content type
        // must come from the response headers.
        var download = await new GreyhoundDownloads(transport).LetterDocumentAsync(7);
        Assert.Equal([37, 80, 68, 70], download.Bytes);
        Assert.Equal(("item 7.pdf", "application/pdf"), (download.FileName, download.ContentType));
    }
}
