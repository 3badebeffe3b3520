/*
 * Sort direction: Ascending is 0 and Descending is 1.
 */
namespace Greyhound.Mcp.GreyhoundLib.Items;

public enum RpcItemOrderDirection
{
    Ascending,
    Descending,
}
