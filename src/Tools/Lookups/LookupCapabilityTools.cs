/*
 * Defines nine MCP tools that each forward to one method of the injected ILookupService and return
 * its task without awaiting it. Eight of them take an optional EmptyInput that is never read,
 * while lookup_filter takes a query string that it passes through unchanged. None of them inspects
 * or reshapes the service's result, so the fields named in the descriptions come entirely from the
 * service. Two tools, get_server_info and get_mcp_info, additionally carry
 * RequiresLicense(McpLicense.None).
 */
using System.ComponentModel;
using Greyhound.Mcp.Services;
using Greyhound.Mcp.Tools.Inputs;
using ModelContextProtocol.Server;

namespace Greyhound.Mcp.Tools.Lookups;

[McpServerToolType]
public sealed class LookupCapabilityTools
{
    /// <summary>
    /// Held as an interface, unlike the lock and metadata tool classes, which take concrete service
    /// types.
    /// </summary>
    private readonly ILookupService _service;

    public LookupCapabilityTools(ILookupService service)
    {
        _service = service;
    }

    [
        McpServerTool(Name = "list_topics"),
        Description("Alle Topics im System (Namen, Beschreibungen, Pfade, IDs).")
    ]
    public Task<object> ListTopics(EmptyInput? input = null)
    {
        // Returning the service task directly means any exception the service throws before
        // handing back its task reaches the caller at once instead of being stored in a task.
        return _service.ListTopicsAsync();
    }

    /// <summary>
    /// The description tells the model that only groups with can_send_email=true may send email;
    /// this method does not enforce that and only lists the groups.
    /// </summary>
    [
        McpServerTool(Name = "list_groups"),
        Description("Alle Gruppen im System (Namen, Pfade, IDs). sender_email ist die Absenderadresse der Gruppe; nur Gruppen mit can_send_email=true können als Gruppe für ausgehende E-Mails (create_item kind='email') verwendet werden.")
    ]
    public Task<object> ListGroups(EmptyInput? input = null)
    {
        return _service.ListGroupsAsync();
    }

    [
        McpServerTool(Name = "list_users"),
        Description("Alle User im System (Username, FormattedName, ID).")
    ]
    public Task<object> ListUsers(EmptyInput? input = null)
    {
        return _service.ListUsersAsync();
    }

    /// <summary>
    /// Which fields are left out of the current-user data is decided by the service; this method
    /// returns its result unfiltered.
    /// </summary>
    [
        McpServerTool(Name = "get_current_user"),
        Description("Gibt die Daten des aktuell authentifizierten Benutzers zurück. Enthält nur sinnvolle Werte: id, username, formatted_name, system_right (Rechte-Liste) und personal_rights. Token, Signatur, Bild und weitere Profildaten werden nicht ausgegeben.")
    ]
    public Task<object> GetCurrentUser(EmptyInput? input = null)
    {
        return _service.GetCurrentUserAsync();
    }

    [
        McpServerTool(Name = "list_colors"),
        Description("Alle Kennzeichnungen (Color-Labels) im System.")
    ]
    public Task<object> ListColors(EmptyInput? input = null)
    {
        return _service.ListColorsAsync();
    }

    [
        McpServerTool(Name = "list_userfields"),
        Description("Alle UserField-Definitionen mit Datentyp, möglichen Werten (Validation), und Markierung für System-Felder.")
    ]
    public Task<object> ListUserFields(EmptyInput? input = null)
    {
        return _service.ListUserFieldsAsync();
    }

    [
        McpServerTool(Name = "lookup_filter"),
        Description("On-demand-Suche in den gespeicherten Filtern. Nur verwenden, wenn der User explizit nach einem Filter-Namen fragt – sonst lieber list_items mit semantischen Filtern verwenden.")
    ]
    public Task<object> LookupFilter(string query)
    {
        // The query goes to the service unchecked, so an empty or null string is not rejected
        // here.
        return _service.LookupFilterAsync(query);
    }

    /// <summary>
    /// Figures in this description, such as the default of 1024, are only text for the model; this
    /// method reads no settings itself.
    /// </summary>
    [
        McpServerTool(Name = "get_server_info"),
        RequiresLicense(McpLicense.None),
        Description("Server-Metadaten und Konfiguration. " +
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
                "Für Diagnose, Versions-Vergleiche zwischen Instanzen und Capability-Checks.")
    ]
    public Task<object> GetServerInfo(EmptyInput? input = null)
    {
        return _service.GetServerInfoAsync();
    }

    [
        McpServerTool(Name = "get_mcp_info"),
        RequiresLicense(McpLicense.None),
        Description("Informationen über diesen MCP-Server selbst (Name, Version, Build-Details, Betriebsmodus, Versandsperre).")
    ]
    public Task<object> GetMcpInfo(EmptyInput? input = null)
    {
        return _service.GetMcpInfoAsync();
    }
}
