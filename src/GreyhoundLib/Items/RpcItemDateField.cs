/*
 * Four item date fields, StartDate (0) through Modified (3).
 */
namespace Greyhound.Mcp.GreyhoundLib.Items;

public enum RpcItemDateField
{
    StartDate,
    EndDate,
    Created,
    Modified,
}
