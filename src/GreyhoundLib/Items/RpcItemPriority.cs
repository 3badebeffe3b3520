/*
 * Five priority levels rising from Lowest (0) to Highest (4).
 */
namespace Greyhound.Mcp.GreyhoundLib.Items;

public enum RpcItemPriority
{
    Lowest,
    Low,
    Normal,
    High,
    Highest,
}
