/*
 * Tests how GreyhoundOptions.FromEnvironment turns a set of environment values into options,
 * including fallbacks for missing or unparseable values. It also tests how
 * OptionsValidator.Validate throws OptionsValidationException carrying the first rule a
 * configuration breaks. That rule decides whether the server starts.
 */
using Greyhound.Mcp.Configuration;

namespace Greyhound.Mcp.Tests;

/// <summary>Options from the environment and the validator's rules, which decide whether the server starts at all.</summary>
public sealed class OptionsTests
{
    /// <summary>
    /// Builds options from name and value pairs held in a dictionary that ignores case in names.
    /// </summary>
    private static GreyhoundOptions Options(params (string Name, string Value)[] environment) =>
        GreyhoundOptions.FromEnvironment(environment.ToDictionary(pair => pair.Name, pair => (string?)pair.Value, StringComparer.OrdinalIgnoreCase));

    [Fact]
    public void Environment_values_are_parsed_with_their_fallbacks()
    {
        var options = Options(("GREYHOUND_HOST", " http://backend:5080/ "), ("GREYHOUND_MCP_HTTP", "yes"), ("GREYHOUND_MCP_PORT", "x"),
            ("GREYHOUND_MCP_ALLOW_SEND", "True"), ("GREYHOUND_MCP_MODE", "READONLY"), ("GREYHOUND_MCP_TELEMETRY", "off"));
        // The host is trimmed and loses its trailing slash, "yes" selects HTTP, the unparseable
        // port falls back to 8080, the mode and "True" are read regardless of case, AllowSend is
        // false, and "off" disables telemetry.
        Assert.Equal(("http://backend:5080", ServerTransport.Http, 8080, false, OperatingMode.ReadOnly, false),
            (options.Host, options.Transport, options.Port, options.AllowSend, options.Mode, options.TelemetryEnabled));
        // "full" is read as ReadWrite.
        Assert.Equal(OperatingMode.ReadWrite, Options(("GREYHOUND_MCP_MODE", "full")).Mode);
        // ToString leaves the password value out.
        Assert.DoesNotContain("secret", Options(("GREYHOUND_PASSWORD", "secret")).ToString());
    }

    [Theory]
    [InlineData("GREYHOUND_HOST is required.")]
    [InlineData("GREYHOUND_HOST must be an absolute HTTP(S) URL.", "GREYHOUND_HOST", "ftp://backend")]
    [InlineData("Backend authentication is required: GREYHOUND_TOKEN or username/password.", "GREYHOUND_HOST", "http://backend", "GREYHOUND_USERNAME", "erika")]
    [InlineData("Hosted mode requires valid TLS certificate/key files, or an explicit insecure exception.", "GREYHOUND_HOST", "http://backend", "GREYHOUND_MCP_TRANSPORT", "http")]
    [InlineData("TLS certificate and key must be configured together.", "GREYHOUND_HOST", "http://backend", "GREYHOUND_MCP_TRANSPORT", "http", "GREYHOUND_MCP_TLS_CERT", "cert.pem")]
    [InlineData("GREYHOUND_MCP_BIND_ADDRESS 'backend' is not valid. Use an IPv4/IPv6 address, 'localhost', '0.0.0.0' or '::'.", "GREYHOUND_HOST", "http://backend", "GREYHOUND_MCP_TRANSPORT", "http", "GREYHOUND_MCP_BIND_ADDRESS", "backend")]
    public void Validator_refuses_a_start_with_its_first_fault(string message, params string[] environment)
    {
        // Chunk(2) turns the flat params list into name and value pairs; the first case passes
        // none, so nothing is set at all.
        var options = Options([.. environment.Chunk(2).Select(pair => (pair[0], pair[1]))]);
        Assert.Equal(message, Assert.Throws<OptionsValidationException>(() => OptionsValidator.Validate(options)).Message);
    }

    [Fact]
    public void Validator_accepts_stdio_with_a_token_and_http_with_the_insecure_flag()
    {
        OptionsValidator.Validate(Options(("GREYHOUND_HOST", "https://backend"), ("GREYHOUND_TOKEN", "t")));
        // Plain HTTP is accepted only with the insecure flag, and localhost is a valid bind
        // address; no token is set in this call and it still must not throw.
        OptionsValidator.Validate(Options(("GREYHOUND_HOST", "http://backend"), ("GREYHOUND_MCP_TRANSPORT", "http"), ("GREYHOUND_MCP_ALLOW_INSECURE_HTTP", "true"), ("GREYHOUND_MCP_BIND_ADDRESS", "localhost")));
    }
}
