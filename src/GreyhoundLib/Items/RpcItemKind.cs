/*
 * Ten item kinds, from Email (0) to File (9).
 */
namespace Greyhound.Mcp.GreyhoundLib.Items;

public enum RpcItemKind
{
    Email,
    Fax,
    Letter,
    Message,
    Call,
    Appointment,
    Task,
    Note,
    Contact,
    File,
}
