namespace Greyhound.Mcp.Services;

/// <summary>
/// The outcome of resolving a template argument: either the value to send as TemplateRef (an id,
/// the normalized value as given, or null) or an error payload for the caller.
/// </summary>
public sealed record TemplateResolution(object? Template, Dictionary<string, object?>? Error);
