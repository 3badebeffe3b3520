/*
 * Describes one attachment in the list from RpcItems.GetAttachmentListAsync, with its own ID
 * beside a separate AttachmentID.
 */
namespace Greyhound.Mcp.GreyhoundLib.Items;

public sealed class RpcAttachmentItem
{
    public long? ID { get; init; }
    public long? AttachmentID { get; init; }
    public string? Name { get; init; }
    public string? ContentType { get; init; }
    public long? Size { get; init; }
    public long? Revision { get; init; }
}
