namespace Greyhound.Mcp.Configuration;

/// <summary>MCP operating mode. ReadOnly forbids side-effecting tools.</summary>
public enum OperatingMode
{
    /// <summary>
    /// ReadWrite is zero, so default(OperatingMode) is ReadWrite.
    /// </summary>
    ReadWrite,
    ReadOnly,
}

/// <summary>Server transport. Stdio is the MCP-conformant default; Http adds an HTTP listener.</summary>
public enum ServerTransport
{
    Stdio,
    Http,
}
