using System.Net;
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Configuration;
using Greyhound.Mcp.GreyhoundLib.Info;
using Microsoft.Extensions.Logging;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Optional, privacy-preserving payload published through the public telemetry API.
/// </summary>
/// <param name="Timestamp">Capture time supplied by the caller.</param>
/// <param name="ToolName">Stable MCP tool name.</param>
/// <param name="CorrelationId">Transport-issued correlation ID or an empty string.</param>
/// <param name="Transport">MCP transport name.</param>
/// <param name="Status">Normalized technical outcome.</param>
/// <param name="ErrorCode">Optional normalized error code.</param>
/// <param name="DurationMs">Measured dispatch duration including argument decoding and execution.</param>
public sealed record ToolCallTelemetryEvent(
    DateTimeOffset Timestamp,
    string ToolName,
    string CorrelationId,
    string Transport,
    string Status,
    string? ErrorCode,
    long DurationMs)
{
    /// <summary>
    /// Numeric version of the public telemetry payload.
    /// </summary>
    public const int SchemaVersion = 1;

    /// <summary>
    /// Stable payload-key prefix shared by all ToolCallTelemetryEvent instances.
    /// </summary>
    public static readonly string KeyPrefix = string.Create(
        System.Globalization.CultureInfo.InvariantCulture,
        $"mcp.v{SchemaVersion}.tools.");

    /// <summary>
    /// Aggregatable data-row key (Count=1, Value=DurationMs).
    /// </summary>
    public string Key => KeyPrefix + ToolName + "." + Status;

    /// <summary>
    /// Maps the event to the existing RPC telemetry data-row format without adding a DTO.
    /// Count is 1 per call and Value is the duration, aggregatable by the server.
    /// </summary>
    public RpcTelemetryData ToTelemetryData() => new()
    {
        Key = Key,
        Platform = Transport,
        Source = Status,
        Context = ToolName,
        Provider = ErrorCode ?? string.Empty,
        Count = 1,
        Value = DurationMs
    };
}

/// <summary>
/// Coordinates optional telemetry recording while isolating telemetry failures from tool execution.
/// </summary>
public sealed partial class ToolCallTelemetryService
{
    /// <summary>
    /// Public anonymous-telemetry product name for this client.
    /// </summary>
    public const string Product = "greyhound-mcp";

    private readonly ITelemetryClient _client;
    private readonly TelemetryAvailability _availability;
    private readonly GreyhoundOptions _options;
    private readonly ILogger<ToolCallTelemetryService> _logger;

    /// <summary>
    /// Hard, fast-fail upper bound for one telemetry request.
    /// </summary>
    public static readonly TimeSpan SendTimeout = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Creates the coordinator.
    /// </summary>
    /// <param name="client">Generated telemetry API client.</param>
    /// <param name="availability">Process-wide unsupported-endpoint cache.</param>
    /// <param name="options">Process configuration.</param>
    /// <param name="logger">Diagnostic logger.</param>
    public ToolCallTelemetryService(
        ITelemetryClient client,
        TelemetryAvailability availability,
        GreyhoundOptions options,
        ILogger<ToolCallTelemetryService> logger)
    {
        _client = client;
        _availability = availability;
        _options = options;
        _logger = logger;
    }

    /// <summary>
    /// Logs one tool call and optionally sends the anonymous telemetry event.
    /// </summary>
    /// <param name="telemetryEvent">Privacy-safe event to publish.</param>
    public async Task RecordAsync(ToolCallTelemetryEvent telemetryEvent)
    {
        // Logged before the opt-out checks, so every call is logged even when telemetry is
        // disabled or unsupported.
        LogToolCall(
            _logger,
            telemetryEvent.ToolName,
            telemetryEvent.Status,
            telemetryEvent.ErrorCode,
            telemetryEvent.DurationMs,
            telemetryEvent.CorrelationId);

        if (!_options.TelemetryEnabled || !_availability.IsSupported)
            return;

        // Bounds the send to SendTimeout. No caller token is linked, so only this timeout can
        // cancel it.
        using var timeout = new CancellationTokenSource(SendTimeout);
        try
        {
            // Exactly one data row per tool call (Count 1, Value the duration).
            await _client.Info.PutTelemetryDataAsync(
                Product,
                [telemetryEvent.ToTelemetryData()],
                string.Empty,
                cancellationToken: timeout.Token);
        }
        catch (HttpRequestException exception) when (
            exception.StatusCode.GetValueOrDefault() == HttpStatusCode.NotFound)
        {
            // A 404 disables sending for the rest of the process. Other status codes, or no status
            // at all, fall through to the general catch, and the next call tries again.
            _availability.MarkUnsupported();
            LogTelemetryUnsupported(_logger);
        }
        catch (Exception exception)
        {
            // All other failures, timeout cancellation included, are logged and swallowed, so a
            // failed send never propagates out of RecordAsync.
            LogTelemetryFailed(_logger, telemetryEvent.ToolName, telemetryEvent.CorrelationId, exception);
        }
    }

    /// <summary>
    /// Source-generated logging. Written at Information for every tool call, with ErrorCode
    /// possibly null.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Tool call {ToolName} finished with {Status} ({ErrorCode}) in {DurationMs} ms [correlation {CorrelationId}].")]
    private static partial void LogToolCall(
        ILogger logger,
        string toolName,
        string status,
        string? errorCode,
        long durationMs,
        string correlationId);

    /// <summary>
    /// Usually logged once, since later calls skip sending. Sends already in flight when the flag
    /// is set may each log it.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "The GREYHOUND server has no telemetry endpoint; tool-call telemetry is disabled for this process.")]
    private static partial void LogTelemetryUnsupported(ILogger logger);

    /// <summary>
    /// The exception is passed so its details appear with the warning.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "Telemetry for tool call {ToolName} could not be written [correlation {CorrelationId}].")]
    private static partial void LogTelemetryFailed(
        ILogger logger,
        string toolName,
        string correlationId,
        Exception exception);
}
