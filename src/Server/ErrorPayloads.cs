/*
 * Builds the error dictionaries that tools return when a request cannot complete. Every factory
 * returns a new dictionary with an "error" code, the tool name, a readable "message" and a
 * "next_step_hint". Some factories add context keys such as item_id, locked_by or
 * required_feature. No state is shared between calls, so a caller may change a returned dictionary
 * without affecting later ones.
 */
namespace Greyhound.Mcp.Server;

/// <summary>
/// Shared MCP error payload shapes.
/// </summary>
public static class ErrorPayloads
{
    /// <summary>
    /// The caller's message and hint pass through unchanged under the generic "request_failed"
    /// code.
    /// </summary>
    public static Dictionary<string, object?> General(string tool, string message, string nextStepHint) => new()
    {
        ["error"] = "request_failed",
        ["tool"] = tool,
        ["message"] = message,
        ["next_step_hint"] = nextStepHint
    };

    public static Dictionary<string, object?> ReadOnly(string tool) => new()
    {
        ["error"] = "tool_disabled_readonly",
        ["tool"] = tool,
        ["message"] = "This instance is read-only.",
        ["next_step_hint"] = "Ask an operator to enable read-write mode."
    };

    /// <summary>
    /// When the caller gives no tool name, the payload names "create_item".
    /// </summary>
    public static Dictionary<string, object?> SendNotAllowed(string tool = "create_item") => new()
    {
        ["error"] = "send_not_allowed",
        ["tool"] = tool,
        ["message"] = "Sending is disabled for this instance.",
        ["next_step_hint"] = "Create or update a draft, or ask an operator to enable sending."
    };

    /// <summary>
    /// lockedBy appears twice: raw under "locked_by" and interpolated into the message.
    /// </summary>
    public static Dictionary<string, object?> Locked(string tool, long itemId, string lockedBy) => new()
    {
        ["error"] = "item_locked",
        ["item_id"] = itemId,
        ["locked_by"] = lockedBy,
        ["tool"] = tool,
        ["message"] = $"Item {itemId} is locked by {lockedBy}.",
        ["next_step_hint"] = "Retry after the other operation completes."
    };

    public static Dictionary<string, object?> LicenseMissing(string tool, string feature) => new()
    {
        ["error"] = "license_missing",
        ["tool"] = tool,
        ["required_feature"] = feature,
        ["message"] = $"The GREYHOUND server has no license for feature '{feature}'; this tool is not available.",
        ["next_step_hint"] = "Ask a GREYHOUND administrator to license the MCP feature."
    };

    /// <summary>
    /// The reason text is appended verbatim after the colon in the message.
    /// </summary>
    public static Dictionary<string, object?> LicenseUnavailable(string tool, string feature, string reason) => new()
    {
        ["error"] = "license_unavailable",
        ["tool"] = tool,
        ["required_feature"] = feature,
        ["message"] = $"The MCP license could not be read from the GREYHOUND server: {reason}",
        ["next_step_hint"] = "Check the GREYHOUND connection and credentials, then retry."
    };

    /// <summary>
    /// The shape matches General, but the separate error code lets clients tell an unsupported
    /// backend operation apart from a failed request.
    /// </summary>
    public static Dictionary<string, object?> Unsupported(string tool, string message, string nextStepHint) => new()
    {
        ["error"] = "backend_operation_unsupported",
        ["tool"] = tool,
        ["message"] = message,
        ["next_step_hint"] = nextStepHint
    };
}
