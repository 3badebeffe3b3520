/*
 * Starts the built Greyhound.Mcp.dll as a child process pointed at the StandIn backend URL, over
 * stdio with an MCP client and over HTTP with raw requests and an MCP client. It checks the tool
 * list, the info tools, the licence gate, telemetry, the JSON log lines and a refused start. One
 * theory instead composes the server in-process to count the tools each operating mode registers.
 * FreePort and WaitForPortAsync let the HTTP test choose a port and wait until the child listens
 * on it.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Greyhound.Mcp.Tests.Support;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace Greyhound.Mcp.Tests;

/// <summary>The built server started as users start it, over stdio and over HTTP, against the stand-in.</summary>
public sealed class ServerStartTests(StandIn standIn) : IClassFixture<StandIn>
{
    /// <summary>
    /// The server dll is expected in the same output directory as the test assembly.
    /// </summary>
    private static readonly string ServerDll = Path.Combine(AppContext.BaseDirectory, "Greyhound.Mcp.dll");
    /// <summary>
    /// Basic credentials for the HTTP tests, sent as the Authorization header.
    /// </summary>
    private static readonly string MaxBasic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("greyhound-max.beispiel:max-secret"));

    [Fact]
    public async Task Stdio_server_answers_the_info_tools_and_keeps_the_licence_gate()
    {
        // A fresh temp log path per run, so the lines read back below come only from this server.
        var log = Path.Combine(Path.GetTempPath(), $"greyhound-mcp-start-{Guid.NewGuid():N}.log");
        await using var client = await McpClient.CreateAsync(new StdioClientTransport(new StdioClientTransportOptions
        {
            Command = "dotnet",
            Arguments = [ServerDll],
            EnvironmentVariables = new Dictionary<string, string?>
            {
                ["GREYHOUND_HOST"] = standIn.Url,
                ["GREYHOUND_TOKEN"] = "erika-token",
                ["GREYHOUND_MCP_LOG_PATH"] = log,
            },
        }));

        var tools = await client.ListToolsAsync();
        // With this token the server lists only the two info tools.
        Assert.Equal(["get_mcp_info", "get_server_info"], tools.Select(tool => tool.Name).Order());

        var info = await client.CallToolAsync("get_server_info");
        Assert.NotEqual(true, info.IsError);
        Assert.Contains("stand-in", Text(info));
        Assert.NotEqual(true, (await client.CallToolAsync("get_mcp_info")).IsError);

        // A tool that is not listed can still be called, and it answers with an error whose JSON
        // names license_missing.
        var gated = await client.CallToolAsync("list_users");
        Assert.True(gated.IsError);
        Assert.Equal("license_missing", JsonDocument.Parse(Text(gated)).RootElement.GetProperty("error").GetString());

        lock (standIn.Store.Sync)
            Assert.Contains(standIn.Store.Telemetry, row => row["Product"]?.ToString() == "greyhound-mcp" && row["Row"]!["Key"] is not null);
        var lines = File.ReadAllLines(log);
        Assert.NotEmpty(lines);
        // Every log line must parse as JSON on its own; Dispose releases each parsed document.
        Assert.All(lines, line => JsonDocument.Parse(line).Dispose());
    }

    [Theory]
    [InlineData(null, 78)]
    [InlineData("readonly", 27)]
    public async Task Read_only_mode_leaves_only_the_reading_tools(string? mode, int count)
    {
        // A null mode is passed as an empty value, which gives the default: 78 tools, against 27
        // in readonly.
        await using var composition = await Composition.StartAsync(standIn, ("GREYHOUND_MCP_MODE", mode ?? ""));
        // The count is read from the registered MCP server options rather than over the protocol.
        var tools = composition.Service<IOptions<McpServerOptions>>().Value.ToolCollection!;
        Assert.Equal(count, tools.Count);
    }

    [Fact]
    public async Task Missing_host_ends_the_process_with_the_validators_message()
    {
        var start = new ProcessStartInfo("dotnet", [ServerDll]) { RedirectStandardError = true, RedirectStandardOutput = true };
        // Every inherited GREYHOUND_ variable is removed so the host is missing for sure; ToArray
        // copies the names first because the loop removes entries.
        foreach (var name in start.Environment.Keys.Where(name => name.StartsWith("GREYHOUND_", StringComparison.OrdinalIgnoreCase)).ToArray())
            start.Environment.Remove(name);
        using var process = Process.Start(start)!;
        var error = await process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        Assert.NotEqual(0, process.ExitCode);
        // The validator's message is the whole of stderr, and stdout stays empty.
        Assert.Equal("GREYHOUND_HOST is required.", error.Trim());
        Assert.Equal("", await process.StandardOutput.ReadToEndAsync());
    }

    [Fact]
    public async Task Http_server_checks_credentials_and_protocol_version_then_serves_mcp()
    {
        var port = FreePort();
        var start = new ProcessStartInfo("dotnet", [ServerDll]) { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["GREYHOUND_HOST"] = standIn.Url;
        start.Environment["GREYHOUND_MCP_TRANSPORT"] = "http";
        start.Environment["GREYHOUND_MCP_BIND_ADDRESS"] = "127.0.0.1";
        start.Environment["GREYHOUND_MCP_PORT"] = port.ToString();
        start.Environment["GREYHOUND_MCP_ALLOW_INSECURE_HTTP"] = "true";
        start.Environment["GREYHOUND_MCP_LOG_PATH"] = Path.Combine(Path.GetTempPath(), $"greyhound-mcp-http-{Guid.NewGuid():N}.log");
        using var server = Process.Start(start)!;
        try
        {
            var endpoint = new Uri($"http://127.0.0.1:{port}/mcp");
            using var http = new HttpClient();
            // Without this wait, the first request could reach the port before the child process
            // listens on it.
            await WaitForPortAsync(port);

            // A request with no Authorization header is refused with 401 and
            // missing_authorization.
            var anonymous = await http.PostAsync(endpoint, new StringContent("{}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
            Assert.Contains("missing_authorization", await anonymous.Content.ReadAsStringAsync());

            using var unknownVersion = new HttpRequestMessage(HttpMethod.Post, endpoint) { Content = new StringContent("{}", Encoding.UTF8, "application/json") };
            unknownVersion.Headers.TryAddWithoutValidation("Authorization", MaxBasic);
            // Valid credentials do not help when the protocol version header names an unknown
            // version; the server answers 400.
            unknownVersion.Headers.TryAddWithoutValidation("MCP-Protocol-Version", "1999-01-01");
            Assert.Equal(HttpStatusCode.BadRequest, (await http.SendAsync(unknownVersion)).StatusCode);

            await using var client = await McpClient.CreateAsync(new HttpClientTransport(new HttpClientTransportOptions
            {
                Endpoint = endpoint,
                AdditionalHeaders = new Dictionary<string, string> { ["Authorization"] = MaxBasic },
            }));
            var info = await client.CallToolAsync("get_server_info");
            Assert.NotEqual(true, info.IsError);
            Assert.Contains("stand-in", Text(info));
        }
        finally
        {
            // The finally block kills the whole process tree, so the server does not outlive the
            // test even when an assertion fails.
            server.Kill(entireProcessTree: true);
            await server.WaitForExitAsync();
        }
    }

    /// <summary>
    /// Joins the text blocks of a tool result and ignores other content blocks.
    /// </summary>
    private static string Text(CallToolResult result) => string.Concat(result.Content.OfType<TextContentBlock>().Select(block => block.Text));

    private static int FreePort()
    {
        // Port 0 lets the system pick a free loopback port; the listener is disposed on return, so
        // the server can bind the port.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private static async Task WaitForPortAsync(int port)
    {
        // Retries every 200 ms; after 100 failures the filter stops matching and the
        // SocketException escapes, which bounds the wait at roughly 20 seconds.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                using var probe = new TcpClient();
                await probe.ConnectAsync(IPAddress.Loopback, port);
                return;
            }
            catch (SocketException) when (attempt < 100)
            {
                await Task.Delay(200);
            }
        }
    }
}
