/*
 * Wraps a tool-call handler so that each call produces at most one telemetry event, whether it
 * returns, throws or is cancelled. The event holds the tool name, a fresh correlation id, the
 * transport, the outcome and the elapsed milliseconds. Create builds the wrapping delegate.
 * Classify turns a returned result into a status and error code: it reads an "error" property from
 * the JSON of the first text block and falls back to IsError. Recording runs in the finally block,
 * and only when the request's services can supply a ToolCallTelemetryService.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;
using Greyhound.Mcp.Configuration;
using Greyhound.Mcp.Services;
using Microsoft.Extensions.DependencyInjection;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace Greyhound.Mcp.Server;

public static partial class ToolCallTelemetryFilter
{
    public const string UnclassifiedErrorCode = "unclassified_error";
    public const string ExceptionErrorCode = "unhandled_exception";

    /// <summary>
    /// Accepts codes of 1 to 64 characters: a lowercase letter followed by lowercase letters,
    /// digits or underscores. For example "read_only" matches, while "ReadOnly" or "2fa" are
    /// recorded as unclassified instead.
    /// </summary>
    [GeneratedRegex("^[a-z][a-z0-9_]{0,63}$", RegexOptions.CultureInvariant)]
    private static partial Regex MachineCode();

    public static McpRequestHandler<CallToolRequestParams, CallToolResult> Create(
        McpRequestHandler<CallToolRequestParams, CallToolResult> next)
    {
        return async (context, cancellationToken) =>
        {
            var timestamp = DateTimeOffset.UtcNow;
            var started = Stopwatch.GetTimestamp();
            var requested = context.Params?.Name;
            // Missing or unregistered names are recorded as "unknown", so arbitrary
            // client-supplied strings never become telemetry tool names.
            var tool = requested is not null && ToolRegistry.IsKnown(requested) ? requested : "unknown";
            var correlationId = Guid.NewGuid().ToString("N");
            (string Status, string? ErrorCode) outcome = ("error", ExceptionErrorCode);

            // The outcome starts as error/unhandled_exception, so any exception other than
            // cancellation leaves that value in place when finally records the event.
            try
            {
                var result = await next(context, cancellationToken);
                outcome = Classify(result);
                return result;
            }
            catch (OperationCanceledException)
            {
                outcome = ("cancelled", null);
                throw;
            }
            finally
            {
                // If Services is null or has no telemetry service, recording is skipped; the
                // result or exception still propagates unchanged.
                var telemetry = context.Services?.GetService<ToolCallTelemetryService>();
                if (telemetry is not null)
                {
                    var options = context.Services!.GetRequiredService<GreyhoundOptions>();
                    var transport = options.Transport.ToString().ToLowerInvariant();
                    var durationMs = (long)Stopwatch.GetElapsedTime(started).TotalMilliseconds;
                    await telemetry.RecordAsync(new ToolCallTelemetryEvent(
                        timestamp,
                        tool,
                        correlationId,
                        transport,
                        outcome.Status,
                        outcome.ErrorCode,
                        durationMs));
                }
            }
        };
    }

    public static (string Status, string? ErrorCode) Classify(CallToolResult result)
    {
        var errorCode = ErrorCodeOf(result);
        if (errorCode is not null)
        {
            return ("error", errorCode);
        }

        return result.IsError == true ? ("error", UnclassifiedErrorCode) : ("success", null);
    }

    private static string? ErrorCodeOf(CallToolResult result)
    {
        var text = result.Content.OfType<TextContentBlock>().FirstOrDefault()?.Text;
        // This cheap prefilter means only a first text block that starts with '{' and contains
        // "error" is parsed; plain-text results skip JSON parsing entirely.
        if (text is null
            || !text.TrimStart().StartsWith('{')
            || !text.Contains("\"error\"", StringComparison.Ordinal))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(text);
            if (!document.RootElement.TryGetProperty("error", out var error))
            {
                return null;
            }

            if (error.ValueKind == JsonValueKind.String
                && error.GetString() is { } code
                && MachineCode().IsMatch(code))
            {
                return code;
            }

            // An error property that is not a string, or a string failing MachineCode such as "Bad
            // Code", still marks the call as failed, but as unclassified.
            return UnclassifiedErrorCode;
        }
        catch (JsonException)
        {
            // Malformed JSON returns null, so Classify falls back to IsError.
            return null;
        }
    }
}
