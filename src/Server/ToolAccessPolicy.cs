using Greyhound.Mcp.Configuration;

namespace Greyhound.Mcp.Server;

/// <summary>
///     Two independent gates on tool *execution* (discovery stays unaffected):
///     ReadOnly mode and the send opt-in (GREYHOUND_ALLOW_SEND).
/// </summary>
public sealed class ToolAccessPolicy
{
    private readonly GreyhoundOptions options;

    public ToolAccessPolicy(GreyhoundOptions options)
    {
        this.options = options;
    }

    public bool IsMutation(string toolName)
    {
        return ToolRegistry.IsMutation(toolName);
    }

    public bool IsSend(string toolName)
    {
        return ToolRegistry.IsSend(toolName);
    }

    public bool IsVisible(string toolName)
    {
        // Discovery hides mutations only in read-only mode; every other mode lists all tools.
        return options.Mode == OperatingMode.ReadWrite || !IsMutation(toolName);
    }

    /// <summary>Returns an error payload if execution is blocked, otherwise null.</summary>
    public Dictionary<string, object?>? CheckDispatch(string toolName, bool sendRequested = false)
    {
        // Read-only is checked first, so a mutating send tool in read-only mode reports the
        // read-only error, not the send one.
        if (options.Mode == OperatingMode.ReadOnly && IsMutation(toolName))
        {
            return ErrorPayloads.ReadOnly(toolName);
        }

        // The send gate applies only when the caller asked to send; the same tool called without a
        // send request passes.
        if (sendRequested && IsSend(toolName) && !options.AllowSend)
        {
            return ErrorPayloads.SendNotAllowed(toolName);
        }

        return null;
    }
}
