namespace Greyhound.Mcp.Services;

[Flags]
public enum McpLicense
{
    /// <summary>
    /// These are flags combined with |, so Read | Write equals 3.
    /// </summary>
    None = 0,
    Read = 1,
    Write = 2,
    Config = 4,
}
