namespace Greyhound.Mcp.Tools;

/// <summary>
/// Mutation defaults to true, so a read-only tool must set Mutation = false explicitly. The flags
/// are independent, and nothing here checks how they combine.
/// </summary>
[AttributeUsage(AttributeTargets.Method, Inherited = false)]
public sealed class ToolPolicyAttribute : Attribute
{
    /// <summary>
    /// True (the default) for tools that can change observable state in GREYHOUND.
    /// </summary>
    public bool Mutation { get; set; } = true;

    /// <summary>
    /// True for tools that deliver something to an external recipient (mail, letter, SMS).
    /// </summary>
    public bool Send { get; set; }

    /// <summary>
    /// True for tools whose effect persists in shared, server-side configuration.
    /// </summary>
    public bool Config { get; set; }

    /// <summary>
    /// True for destructive tools.
    /// </summary>
    public bool Destructive { get; set; }
}
