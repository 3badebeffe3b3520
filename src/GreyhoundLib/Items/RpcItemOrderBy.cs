/*
 * Seventeen item sort keys; None comes last with value 16.
 */
namespace Greyhound.Mcp.GreyhoundLib.Items;

public enum RpcItemOrderBy
{
    Group,
    User,
    Topic,
    Color,
    Priority,
    From,
    Subject,
    Number,
    Size,
    StartDate,
    EndDate,
    Created,
    Modified,
    Remind,
    Recipient,
    Id,
    None,
}
