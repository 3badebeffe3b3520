namespace Greyhound.Mcp.Services;

/// <summary>
/// Process-wide capability cache for the server telemetry endpoint.
/// </summary>
public sealed class TelemetryAvailability
{
    /// <summary>
    /// Volatile so that a flag set after one call's 404 is seen by calls on other threads. Once
    /// set, it is never cleared.
    /// </summary>
    private volatile bool _unsupported;

    /// <summary>
    /// Indicates whether the server still advertises telemetry support.
    /// </summary>
    public bool IsSupported => !_unsupported;

    /// <summary>
    /// Marks telemetry as unavailable for the current process session.
    /// </summary>
    public void MarkUnsupported() => _unsupported = true;
}
