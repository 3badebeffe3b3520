namespace Greyhound.Mcp.Client;

/// <summary>
/// A whole download held in memory: the body, the file name from Content-Disposition (as sent,
/// possibly quoted or percent-encoded) and the Content-Type, either of which may be null.
/// </summary>
public sealed record GreyhoundDownload(byte[] Bytes, string? FileName, string? ContentType);
