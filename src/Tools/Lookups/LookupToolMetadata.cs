/*
 * Holds the lookup tools' description texts as constants and their JSON input schemas, one per
 * tool name, mirroring LookupCapabilityTools. Each constant repeats, word for word, the text of
 * the matching Description attribute there, and the schemas describe the parameters those methods
 * accept. Nothing in this class validates input; it is data only.
 */
using System.Text.Json;

namespace Greyhound.Mcp.Tools.Lookups;

public static class LookupToolMetadata
{
    /// <summary>
    /// The ListTopics method's attribute carries its own literal copy of this text rather than
    /// referring to this constant, so the two have to be edited together to stay the same.
    /// </summary>
    public const string ListTopicsDescription = "Alle Topics im System (Namen, Beschreibungen, Pfade, IDs).";

    public const string ListGroupsDescription = "Alle Gruppen im System (Namen, Pfade, IDs). sender_email ist die Absenderadresse der Gruppe; nur Gruppen mit can_send_email=true können als Gruppe für ausgehende E-Mails (create_item kind='email') verwendet werden.";


    public const string ListUsersDescription = "Alle User im System (Username, FormattedName, ID).";

    public const string GetCurrentUserDescription = "Gibt die Daten des aktuell authentifizierten Benutzers zurück. Enthält nur sinnvolle Werte: id, username, formatted_name, system_right (Rechte-Liste) und personal_rights. Token, Signatur, Bild und weitere Profildaten werden nicht ausgegeben.";

    public const string ListColorsDescription = "Alle Kennzeichnungen (Color-Labels) im System.";

    /// <summary>
    /// The constant is spelled Userfields while the tool method is ListUserFields; the tool name
    /// list_userfields is what links them.
    /// </summary>
    public const string ListUserfieldsDescription = "Alle UserField-Definitionen mit Datentyp, möglichen Werten (Validation), und Markierung für System-Felder.";

    public const string LookupFilterDescription = "On-demand-Suche in den gespeicherten Filtern. Nur verwenden, wenn der User explizit nach einem Filter-Namen fragt – sonst lieber list_items mit semantischen Filtern verwenden.";
    /// <summary>
    /// Built by concatenating literals, so this is still a single compile-time constant;
    /// GetServerInfo's attribute concatenates the same pieces separately.
    /// </summary>
    public const string GetServerInfoDescription = "Server-Metadaten und Konfiguration. " +
        "Bündelt RpcInfo_GetServerInfo (Version, PublicUrl, PublicHost, Edition, Hostname, ServerTime) " +
        "und RpcInfo_GetServerSettings (MaxSearchResults, ElementsPerPage, ElementsPerList, " +
        "EventsPerPage, UseItemCount, CurrencyCode, CountryPrefix). " +
        "Gibt ein aufbereitetes 'highlights'-Objekt und die rohen Antworten ('raw_info', 'raw_settings') zurück.\n\n" +
        "Wichtige Felder fürs LLM:\n" +
        "- 'max_search_results': harte Obergrenze der DB-Volltextsuche (Default 1024, oft auf 4096 erhöht). " +
        "Bei generischen Suchen kann die Suche serverseitig auf diesen Wert abgeschnitten werden, " +
        "BEVOR User-Permissions und API-Filter greifen. Das ist nicht automatisch detektierbar " +
        "(siehe list_items-Description), aber bei direkter User-Frage ('Wo liegt das Suchlimit?') hier ablesbar.\n" +
        "- 'elements_per_page': Server-seitige Pagination-Größe; relevant für interne Logik.\n" +
        "Für Diagnose, Versions-Vergleiche zwischen Instanzen und Capability-Checks.";

    public const string GetMcpInfoDescription = "Informationen über diesen MCP-Server selbst (Name, Version, Build-Details, Betriebsmodus, Versandsperre).";

    /// <summary>
    /// Nine entries, one per tool in LookupCapabilityTools. Eight are empty object schemas because
    /// those tools ignore their input, and only lookup_filter requires a string query. The ordinal
    /// comparer makes key lookups case-sensitive, and Clone keeps each element usable apart from
    /// its JsonDocument.
    /// </summary>
    public static IReadOnlyDictionary<string, JsonElement> Schemas { get; } = new Dictionary<string, JsonElement>(StringComparer.Ordinal)
    {
        ["list_topics"] = JsonDocument.Parse("""{"type":"object","properties":{}}""").RootElement.Clone(),
        ["list_groups"] = JsonDocument.Parse("""{"type":"object","properties":{}}""").RootElement.Clone(),
        ["list_users"] = JsonDocument.Parse("""{"type":"object","properties":{}}""").RootElement.Clone(),
        ["get_current_user"] = JsonDocument.Parse("""{"type":"object","properties":{}}""").RootElement.Clone(),
        ["list_colors"] = JsonDocument.Parse("""{"type":"object","properties":{}}""").RootElement.Clone(),
        ["list_userfields"] = JsonDocument.Parse("""{"type":"object","properties":{}}""").RootElement.Clone(),
        ["lookup_filter"] = JsonDocument.Parse("""{"type":"object","required":["query"],"properties":{"query":{"type":"string"}}}""").RootElement.Clone(),
        ["get_server_info"] = JsonDocument.Parse("""{"type":"object","properties":{}}""").RootElement.Clone(),
        ["get_mcp_info"] = JsonDocument.Parse("""{"type":"object","properties":{}}""").RootElement.Clone()
    };
}
