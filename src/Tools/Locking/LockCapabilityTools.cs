/*
 * Defines two MCP tools, lock_item and unlock_item, that hand an item ID unchanged to the injected
 * LockService and return whatever it produces. The class keeps no state of its own, and nothing
 * here pairs the two calls, so an item locked through lock_item stays locked until unlock_item is
 * called for it.
 */
using System.ComponentModel;
using Greyhound.Mcp.Services;
using ModelContextProtocol.Server;

namespace Greyhound.Mcp.Tools.Locking;

[McpServerToolType]
public sealed class LockCapabilityTools
{
    /// <summary>
    /// The only dependency, set once by the constructor and used by both tools.
    /// </summary>
    private readonly LockService _service;

    public LockCapabilityTools(LockService service)
    {
        _service = service;
    }

    [
        McpServerTool(Name = "lock_item"),
        Description(
            "Sperrt ein GREYHOUND-Item explizit (API-Level-Lock via RpcItems_Lock).\n\n" +
            "Normalerweise übernimmt der MCP-Server das Sperren intern vor jeder Schreiboperation. " +
            "Dieses Tool ist für den seltenen Fall gedacht, dass ein Item manuell für eine Folge " +
            "von Operationen gesperrt gehalten werden soll.\n\n" +
            "WICHTIG: Nach dem expliziten Lock muss unlock_item aufgerufen werden, sonst bleibt das Item für andere Benutzer gesperrt."),
        ToolPolicy
    ]
    public async Task<object> LockItem(long item_id)
    {
        // The service result is awaited and returned as is, without inspection.
        return await _service.LockItemAsync(item_id);
    }

    [
        McpServerTool(Name = "unlock_item"),
        Description(
            "Entsperrt ein zuvor explizit gesperrtes GREYHOUND-Item (RpcItems_Unlock).\n\n" +
            "Sollte nach lock_item aufgerufen werden, sobald die Folge von Operationen abgeschlossen ist."),
        ToolPolicy
    ]
    public async Task<object> UnlockItem(long item_id)
    {
        // No check is made here that the item was locked through lock_item first; the ID goes
        // straight to the service.
        return await _service.UnlockItemAsync(item_id);
    }
}
