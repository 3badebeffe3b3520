/*
 * Five ordering comparisons from LessEqual (0), unlike RpcCompareOperator, which starts at Equal.
 */
namespace Greyhound.Mcp.GreyhoundLib.Items;

public enum RpcItemOperator
{
    LessEqual,
    Less,
    Equal,
    Greater,
    GreaterEqual,
}
