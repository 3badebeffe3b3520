using Greyhound.Mcp.Services;

namespace Greyhound.Mcp.Tools;

/// <summary>
/// Marks an MCP tool as belonging to an add-on that requires the given license.
/// </summary>
[AttributeUsage(AttributeTargets.Method, Inherited = false)]
public sealed class RequiresLicenseAttribute : Attribute
{
    /// <summary>
    /// Applies only to methods and is not inherited. Each tool takes at most one licence.
    /// </summary>
    public RequiresLicenseAttribute(McpLicense license) => License = license;

    public McpLicense License { get; }
}
