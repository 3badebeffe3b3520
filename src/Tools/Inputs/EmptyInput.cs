/*
 * Input record for tools without parameters; its single optional property stays null.
 */
using System.ComponentModel;

namespace Greyhound.Mcp.Tools.Inputs;

public sealed record EmptyInput(
    [property: Description("No parameters required.")] string? _unused = null);
