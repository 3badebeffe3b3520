/*
 * Two ways to combine conditions: And is 0 and Or is 1.
 */
namespace Greyhound.Mcp.GreyhoundLib.Items;

public enum RpcCombineOperator
{
    And,
    Or,
}
