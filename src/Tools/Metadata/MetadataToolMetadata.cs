/*
 * Keeps the metadata tools' description texts and hand-written JSON input schemas as data keyed by
 * tool name. The texts repeat the Description attributes in MetadataCapabilityTools verbatim, and
 * the schemas spell out which arguments each tool must receive.
 */
using System.Text.Json;

namespace Greyhound.Mcp.Tools.Metadata;

public static class MetadataToolMetadata
{
    public const string AddRemarkDescription =
        "Fügt eine Anmerkung an ein GREYHOUND-Item an.\n\n" +
        "Anmerkungen sind interne Kommentare, die dauerhaft am Item gespeichert werden. " +
        "Typisch für Bearbeitungshinweise oder Kontext bei Zuweisung. " +
        "Mehrere Anmerkungen pro Item sind möglich. " +
        "Für schnelle Aktions-Notizen: Viele Setter haben auch einen eigenen 'remark'-Parameter — der wird direkt mit der Aktion protokolliert.";

    /// <summary>
    /// The longest description. It also asks the model to re-run list_items right before bulk
    /// changes instead of reusing earlier IDs, which nothing in these tools enforces.
    /// </summary>
    public const string SetItemUserfieldDescription =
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
        "Bei deutlicher Abweichung zur vorher gezeigten Liste oder bei irreversiblen Aktionen (delete_item_permanent) vorher kurz rueckfragen; uebersprungene Items (gesperrt/geloescht) im Ergebnis benennen.";

    /// <summary>
    /// The attribute on SetItemUserFields holds its own literal copy of this text and does not
    /// refer to this constant.
    /// </summary>
    public const string SetItemUserfieldsDescription =
        "Setzt mehrere Benutzerfelder eines GREYHOUND-Items in einem Lock-Zyklus.\n\n" +
        "Effizienter als mehrfaches set_item_userfield, weil nur einmal gesperrt wird. " +
        "Feldnamen per list_userfields abfragen.";

    /// <summary>
    /// add_remark requires both item_id and remark, matching the method's two required parameters.
    /// set_item_userfield requires only field_name and value, leaving item_id and item_ids both
    /// optional, which fits the tool method's fallback to an empty ID array. set_item_userfields
    /// requires item_id and fields, where fields is an object whose values must be strings, the
    /// shape of the IReadOnlyDictionary&lt;string, string&gt; parameter.
    /// </summary>
    public static IReadOnlyDictionary<string, JsonElement> Schemas { get; } = new Dictionary<string, JsonElement>(StringComparer.Ordinal)
    {
        ["add_remark"] = JsonDocument.Parse("""{"type":"object","required":["item_id","remark"],"properties":{"item_id":{"type":"integer"},"remark":{"type":"string","description":"Text der Anmerkung"}}}""").RootElement.Clone(),
        ["set_item_userfield"] = JsonDocument.Parse("""{"type":"object","required":["field_name","value"],"properties":{"item_id":{"type":"integer","description":"Einzelnes Item (alternativ item_ids)."},"item_ids":{"type":"array","items":{"type":"integer"},"description":"Mehrere Items auf einmal (Bulk)."},"field_name":{"type":"string","description":"Name des Benutzerfelds"},"value":{"type":"string","description":"Neuer Wert"},"remark":{"type":"string","description":"Optionaler Kommentar"}}}""").RootElement.Clone(),
        ["set_item_userfields"] = JsonDocument.Parse("""{"type":"object","required":["item_id","fields"],"properties":{"item_id":{"type":"integer"},"fields":{"type":"object","description":"Dict mit Feldname → Wert (z.B. {'Kundennummer': '1234'})","additionalProperties":{"type":"string"}},"remark":{"type":"string","description":"Optionaler Kommentar"}}}""").RootElement.Clone()
    };
}
