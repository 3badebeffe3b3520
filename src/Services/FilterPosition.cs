namespace Greyhound.Mcp.Services
{
    /// <summary>
    /// Das <c>position</c> einer Filter-Operation, wie die MCP-Tools es tragen:
    /// an die Spitze oder das Ende, oder vor oder hinter einen anderen
    /// Filter derselben Ebene.
    /// </summary>
    public sealed record FilterPosition(string Placement, object? Reference = null);
}
