/*
 * Eight item states, from Open (0) to Rejected (7).
 */
namespace Greyhound.Mcp.GreyhoundLib.Items;

public enum RpcItemState
{
    Open,
    New,
    Question,
    Answer,
    Done,
    Forward,
    Draft,
    Rejected,
}
