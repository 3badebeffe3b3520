/*
 * Lowercase status strings for a tool call: success, error or cancelled.
 */
namespace Greyhound.Mcp.Services;

public static class ToolCallStatus
{
    public const string Success = "success";
    public const string Error = "error";
    public const string Cancelled = "cancelled";
}
