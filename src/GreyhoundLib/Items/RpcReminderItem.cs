/*
 * One entry from RpcItems.GetReminderListAsync: an item ID and its Remind time as a
 * DateTimeOffset.
 */
namespace Greyhound.Mcp.GreyhoundLib.Items;

public sealed class RpcReminderItem
{
    public long? ID { get; init; }
    public DateTimeOffset? Remind { get; init; }
}
