using Greyhound.Mcp.GreyhoundLib.Items;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Maps the priority names of the tool schemas (lowest, low, normal, high, highest) to the
/// backend's RpcItemPriority ordinals 0..4.
/// </summary>
public static class PriorityValues
{
    private static readonly string[] Names = Enum.GetNames<RpcItemPriority>();

    public static int ToBackendValue(string? priority)
    {
        var index = Array.FindIndex(Names, name => string.Equals(name, priority?.Trim(), StringComparison.OrdinalIgnoreCase));
        return index >= 0
            ? index
            : throw new ArgumentException($"Unknown priority '{priority}'. Use lowest, low, normal, high or highest.", nameof(priority));
    }
}
