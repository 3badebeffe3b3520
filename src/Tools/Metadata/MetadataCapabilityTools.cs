/*
 * Defines three MCP tools that write remarks and user fields on items. Each one turns its flat
 * arguments into a request record for the injected MetadataService and awaits the result.
 * add_remark and set_item_userfields pass their arguments through one to one, while
 * set_item_userfield first folds its two alternative item arguments into a single array of IDs.
 * Field values travel as strings in every case, leaving any conversion to the service or beyond.
 */
using System.ComponentModel;
using Greyhound.Mcp.Services;
using ModelContextProtocol.Server;

namespace Greyhound.Mcp.Tools.Metadata;

[McpServerToolType]
public sealed class MetadataCapabilityTools
{
    /// <summary>
    /// A concrete service type, set once in the constructor and shared by all three tools.
    /// </summary>
    private readonly MetadataService _service;

    public MetadataCapabilityTools(MetadataService service)
    {
        _service = service;
    }

    [
        McpServerTool(Name = "add_remark"),
        Description(
            "Fügt eine Anmerkung an ein GREYHOUND-Item an.\n\n" +
            "Anmerkungen sind interne Kommentare, die dauerhaft am Item gespeichert werden. " +
            "Typisch für Bearbeitungshinweise oder Kontext bei Zuweisung. " +
            "Mehrere Anmerkungen pro Item sind möglich. " +
            "Für schnelle Aktions-Notizen: Viele Setter haben auch einen eigenen 'remark'-Parameter — der wird direkt mit der Aktion protokolliert."),
        ToolPolicy
    ]
    public async Task<object> AddRemark(long item_id, string remark)
    {
        // Neither argument is checked here, so an empty remark goes to the service as is.
        return await _service.AddRemarkAsync(new AddRemarkRequest(item_id, remark));
    }

    [
        McpServerTool(Name = "set_item_userfield"),
        Description(
            "Setzt ein einzelnes Benutzerfeld eines GREYHOUND-Items.\n\n" +
            "Feldnamen per list_userfields abfragen. " +
            "Der Wert wird als String übergeben — GREYHOUND konvertiert intern je nach Feldtyp. " +
            "Für mehrere Felder in einem Schritt: set_item_userfields verwenden.\n\n" +
            "NUR FÜR NACHRICHTEN-ITEMS:\n" +
            "Benutzerfelder sind nur an Kommunikations-Items (kind: email, fax, letter, message, call) verfügbar. " +
            "Bei note, task, appointment, contact und file lehnt GREYHOUND den Aufruf ab. " +
            "Den Fehler NICHT mit demselben Item wiederholen, sondern dem Nutzer melden.\n\n" +
            "AKTUALITÄT BEI MASSENAKTIONEN (Live-System!):\n" +
            "GREYHOUND-Listen sind Momentaufnahmen — der Bestand ändert sich laufend (neue Mails, zwischenzeitlich bearbeitet, Kennzeichnung entfernt, gelöscht). " +
            "Wird eine mutierende Aktion auf eine Menge aus einer frueheren Auflistung angewendet (z.B. 'erledige alle ohne Handlungsbedarf'), NICHT die zuvor gezeigten IDs wiederverwenden. " +
            "Stattdessen den Filter unmittelbar vor der Aktion mit list_items neu auswerten (include_body_snippet=false — billig, nur Metadaten) und die Bulk-Aktion (item_ids) auf die FRISCHEN Treffer anwenden. " +
            "So fallen zwischenzeitlich geaenderte Items automatisch heraus. " +
            "Bei deutlicher Abweichung zur vorher gezeigten Liste oder bei irreversiblen Aktionen (delete_item_permanent) vorher kurz rueckfragen; uebersprungene Items (gesperrt/geloescht) im Ergebnis benennen."),
        ToolPolicy
    ]
    public async Task<object> SetItemUserField(
        string field_name,
        string value,
        long? item_id = null,
        long[]? item_ids = null,
        string? remark = null)
    {
        // item_ids wins whenever it is non-null, even when it is empty. For example, item_id 42
        // with item_ids null gives [42], item_id 42 with item_ids [1,2] gives [1,2], and both null
        // give an empty array, which is still sent to the service.
        return await _service.SetItemUserFieldAsync(new SetItemUserFieldRequest(
            item_ids ?? (item_id.HasValue ? [item_id.Value] : Array.Empty<long>()),
            field_name,
            value,
            remark));
    }

    [
        McpServerTool(Name = "set_item_userfields"),
        Description(
            "Setzt mehrere Benutzerfelder eines GREYHOUND-Items in einem Lock-Zyklus.\n\n" +
            "Effizienter als mehrfaches set_item_userfield, weil nur einmal gesperrt wird. " +
            "Feldnamen per list_userfields abfragen."),
        ToolPolicy
    ]
    public async Task<object> SetItemUserFields(
        long item_id,
        IReadOnlyDictionary<string, string> fields,
        string? remark = null)
    {
        // Always targets a single item. The dictionary goes into the request unchanged, and an
        // empty one is not rejected here.
        return await _service.SetItemUserFieldsAsync(new SetItemUserFieldsRequest(
            item_id,
            fields,
            remark));
    }
}
