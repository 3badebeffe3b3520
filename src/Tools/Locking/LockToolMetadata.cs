/*
 * Keeps the lock tools' description texts and JSON input schemas as plain data, keyed by the same
 * tool names the MCP attributes use.
 */
using System.Text.Json;

namespace Greyhound.Mcp.Tools.Locking;

public static class LockToolMetadata
{
    /// <summary>
    /// The Description attribute on LockItem repeats this text literally instead of referring to
    /// this constant, so the two have to be edited together to stay the same.
    /// </summary>
    public const string LockItemDescription =
        "Sperrt ein GREYHOUND-Item explizit (API-Level-Lock via RpcItems_Lock).\n\n" +
        "Normalerweise übernimmt der MCP-Server das Sperren intern vor jeder Schreiboperation. " +
        "Dieses Tool ist für den seltenen Fall gedacht, dass ein Item manuell für eine Folge " +
        "von Operationen gesperrt gehalten werden soll.\n\n" +
        "WICHTIG: Nach dem expliziten Lock muss unlock_item aufgerufen werden, sonst bleibt das Item für andere Benutzer gesperrt.";

    public const string UnlockItemDescription =
        "Entsperrt ein zuvor explizit gesperrtes GREYHOUND-Item (RpcItems_Unlock).\n\n" +
        "Sollte nach lock_item aufgerufen werden, sobald die Folge von Operationen abgeschlossen ist.";

    /// <summary>
    /// Keys compare ordinally, so lookups are case-sensitive, and Clone gives each element a life
    /// independent of its JsonDocument. Both schemas require an integer item_id, matching the long
    /// parameter of the tool methods.
    /// </summary>
    public static IReadOnlyDictionary<string, JsonElement> Schemas { get; } = new Dictionary<string, JsonElement>(StringComparer.Ordinal)
    {
        ["lock_item"] = JsonDocument.Parse("""{"type":"object","required":["item_id"],"properties":{"item_id":{"type":"integer","description":"ID des zu sperrenden Items"}}}""").RootElement.Clone(),
        ["unlock_item"] = JsonDocument.Parse("""{"type":"object","required":["item_id"],"properties":{"item_id":{"type":"integer","description":"ID des zu entsperrenden Items"}}}""").RootElement.Clone()
    };
}
