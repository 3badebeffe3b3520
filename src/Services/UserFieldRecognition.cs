/*
 * Holds three optional string settings, each null by default.
 */
namespace Greyhound.Mcp.Services;

public sealed record UserFieldRecognition(
    string? Regex = null,
    string? Match = null,
    string? RemoveChars = null);
