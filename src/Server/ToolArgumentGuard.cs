using System.Text.Json;
using Greyhound.Mcp.Services;

namespace Greyhound.Mcp.Server;

/// <summary>
///     Rejects unknown arguments on config tools. Without this guard, a tool
///     invocation with a parameter the server does not know anymore was
///     invoked with all known parameters defaultable — the unknown one was
///     silently ignored.
/// </summary>
public static class ToolArgumentGuard
{
    /// <summary>
    ///     Returns a decision error for unknown arguments on config-licensed
    ///     tools, otherwise null.
    /// </summary>
    public static Dictionary<string, object?>? Check(string tool, IEnumerable<string> argumentNames)
    {
        // Null names mean nothing to check, so the call passes.
        if (argumentNames is null)
        {
            return null;
        }

        // Only config-licensed tools (Config alone or with Write) are guarded; other tools, and
        // unknown names (license None), pass.
        if (!ToolRegistry.RequiredLicense(tool).HasFlag(McpLicense.Config))
        {
            return null;
        }

        // A tool with no schema in the catalog cannot be checked and passes.
        if (!ToolSchemaCatalog.Schemas.TryGetValue(tool, out var schema))
        {
            return null;
        }

        // A schema without an object-typed properties member allows no names, so every argument is
        // reported unknown.
        var properties = schema.TryGetProperty("properties", out var propertiesElement)
                         && propertiesElement.ValueKind == JsonValueKind.Object
            ? propertiesElement.EnumerateObject().Select(property => property.Name).ToArray()
            : Array.Empty<string>();

        // Names compare case-sensitively, and the caller's order and duplicates are kept in the
        // report.
        var unknown = argumentNames.Where(name => !properties.Contains(name, StringComparer.Ordinal)).ToArray();
        if (unknown.Length == 0)
        {
            return null;
        }

        var payload = ErrorPayloads.General(
            tool,
            "Unknown parameter(s): " + string.Join(", ", unknown) + ". Nothing was changed.",
            "The client probably uses an outdated tool schema: reload the tool list (restart the MCP connection) and retry with the allowed parameters.");
        // Replaces the general error code with a machine-readable one that telemetry classifies as
        // is.
        payload["error"] = "unknown_parameters";
        payload["unknown_parameters"] = unknown;
        payload["allowed_parameters"] = properties;
        return payload;
    }
}
