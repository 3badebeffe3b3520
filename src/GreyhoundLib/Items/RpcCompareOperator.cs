/*
 * Twelve comparisons: equality, prefix, suffix and substring tests with negations, then ordering.
 */
namespace Greyhound.Mcp.GreyhoundLib.Items;

public enum RpcCompareOperator
{
    Equal,
    NotEqual,
    Starts,
    NotStarts,
    Ends,
    NotEnds,
    Contains,
    NotContains,
    Greater,
    GreaterEqual,
    Less,
    LessEqual,
}
