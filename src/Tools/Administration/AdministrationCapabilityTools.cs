/*
 * Exposes administration of groups, user categories, filters, user-defined fields, text blocks,
 * signatures and templates as named Model Context Protocol tools. Each tool method does no work of
 * its own: it turns its loose parameters into the argument shape one of seven injected services
 * expects, awaits that service and returns its result unchanged. JSON-valued inputs such as flags,
 * periods, ranges and group assignments are converted by AdministrationToolInputParser before the
 * service is called, and reference lists go through References. The class holds no state besides
 * the services, so tools can be called in any order; only the descriptions ask clients to read
 * before they replace lists.
 */
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Greyhound.Mcp.Services;
using ModelContextProtocol.Server;

namespace Greyhound.Mcp.Tools.Administration;

	/// <summary>
	/// Tool container discovered by the Model Context Protocol server through McpServerToolType.
	/// Every tool here carries RequiresLicense(McpLicense.Config). The list and get tools are
	/// marked ToolPolicy(Mutation = false), and every create, update and delete tool uses plain
	/// ToolPolicy. Parameter names are written in snake_case and match the names used inside the
	/// description texts. When a tool is renamed or a parameter is added, the description string
	/// must be changed with it, because clients see only the tool name, the parameters and that
	/// text.
	/// </summary>
	[McpServerToolType]
	public sealed class AdministrationCapabilityTools
	{
	    /// <summary>
	    /// Backs create_group, update_group and delete_group. GroupFields bundles the contact and
	    /// description values for both create and update.
	    /// </summary>
	    private readonly GroupAdministrationService _groupService;
	    /// <summary>
	    /// Used only by list_categories. The other tools take categories as raw references and do
	    /// not resolve them here.
	    /// </summary>
	    private readonly CategoryAdministrationService _categoryService;
	    /// <summary>
	    /// Backs create_filter, update_filter, delete_filter and get_filter. It receives criteria
	    /// already parsed into FilterCriteria and AdvancedFilterCriteria.
	    /// </summary>
	    private readonly FilterAdministrationService _filterService;
	    /// <summary>
	    /// Backs create_userfield, update_userfield and delete_userfield through
	    /// UserFieldProperties.
	    /// </summary>
	    private readonly UserFieldAdministrationService _userFieldService;
	    /// <summary>
	    /// Backs create_textblock, update_textblock and delete_textblock through TextBlockContent.
	    /// </summary>
	    private readonly TextBlockAdministrationService _textBlockService;
	    /// <summary>
	    /// Backs list_signatures, create_signature, update_signature and delete_signature.
	    /// </summary>
	    private readonly SignatureAdministrationService _signatureService;
	    /// <summary>
	    /// Backs list_templates, create_template, update_template and delete_template through
	    /// TemplateContent.
	    /// </summary>
	    private readonly TemplateAdministrationService _templateService;

    /// <summary>
    /// Takes one instance of each of the seven services. Whatever constructs this class must be
    /// able to supply every one of them, even for a call that uses only one.
    /// </summary>
    public AdministrationCapabilityTools(
        GroupAdministrationService groupService,
        CategoryAdministrationService categoryService,
        FilterAdministrationService filterService,
        UserFieldAdministrationService userFieldService,
        TextBlockAdministrationService textBlockService,
        SignatureAdministrationService signatureService,
        TemplateAdministrationService templateService)
    {
        // The fields are readonly and assigned only here. The constructor stores what it receives
        // and checks none of it.
        _groupService = groupService;
        _categoryService = categoryService;
        _filterService = filterService;
        _userFieldService = userFieldService;
        _textBlockService = textBlockService;
        _signatureService = signatureService;
        _templateService = templateService;
    }

    /// <summary>
    /// The tool name "create_group" is the public identifier. Renaming it breaks clients that call
    /// it by name. parent stays a raw JsonElement because the description allows a name, a path or
    /// a numeric ID, and the service decides how to read it. The seven optional values go into
    /// GroupFields in the order email, description, phone, fax, mobile, postal_address,
    /// force_topic. That order differs from the parameter list, so it must follow the GroupFields
    /// constructor, not the signature. categories is passed through References, so an omitted list
    /// arrives as null. The description advertises a fallback to a default category in that case.
    /// </summary>
    [McpServerTool(Name = "create_group")]
    [Description("Legt eine neue Gruppe an (z.B. Abteilung oder Postfach wie 'RETOUREN' mit retouren@shop.example).\n\nGruppen sind hierarchisch: parent (Name, vollständiger Pfad oder ID einer bestehenden Gruppe) macht die neue Gruppe zur Untergruppe. email, phone, fax, mobile, postal_address, description und force_topic sind optional. Telefon-, Fax- und Mobilnummern bestehen aus Ziffern mit optionalem führendem + (Leerzeichen, Klammern und Bindestriche werden entfernt) oder haben die Form Name <Nummer>. Welche Mitarbeiter in der Gruppe arbeiten, steuern ihre Benutzergruppen (categories, siehe list_categories); einzelne Mitglieder lassen sich nicht direkt zuordnen.\n\nSichtbarkeit: Gruppen werden systemweit angelegt und über Benutzergruppen (categories, siehe list_categories) gesteuert. Ohne CategoryRef sieht niemand die Gruppe. categories akzeptiert Namen oder IDs. Ohne categories sucht das Tool die Kategorie 'Alle Mitarbeiter'; fehlt sie, wird NICHT angelegt, sondern status='need_categories' mit available_categories zurückgegeben. Dann beim Nutzer nachfragen und mit categories=[...] erneut aufrufen.\n\nDuplikate: Existiert der Name auf derselben Ebene bereits, liefert das Tool status='duplicate' mit den bestehenden IDs und Pfaden und legt nichts an. Mit create_anyway=true kann das Anlegen ausdrücklich erzwungen werden. Nach erfolgreichem Anlegen wird der Gruppenkatalog aktualisiert (set_item_group kennt die Gruppe sofort); die Rückgabe enthält status='created', id, name, path, email, parent_ref, category_refs, description, phone, fax, mobile, postal_address und force_topic.")]
    [ToolPolicy]
    [RequiresLicense(McpLicense.Config)]
    public async Task<object> CreateGroup(
        string name,
        string? email = null,
        JsonElement? parent = null,
        JsonElement[]? categories = null,
        string? description = null,
        string? phone = null,
        string? fax = null,
        string? mobile = null,
        string? postal_address = null,
        bool? force_topic = null,
        bool create_anyway = false)
        => await _groupService.CreateGroupAsync(
            name,
            parent,
            References(categories),
            new GroupFields(email, description, phone, fax, mobile, postal_address, force_topic),
            create_anyway);

    /// <summary>
    /// Mirrors create_group, but the first argument is the group to change and a separate name
    /// allows renaming. There is no create_anyway. Every optional parameter defaults to null, which
    /// the description calls "not passed, keep as is". force_topic is bool?, so an explicit false
    /// can be told apart from an omitted value. References keeps an empty categories array as an
    /// empty array, not null, so the service can still reject the empty replacement the description
    /// forbids.
    /// </summary>
    [McpServerTool(Name = "update_group")]
    [Description("Ändert eine bestehende Gruppe: Name, übergeordnete Gruppe, Sichtbarkeits-Kategorien, E-Mail-Adresse, Telefon, Fax, Mobil, Postanschrift, Beschreibung und/oder force_topic.\n\ngroup ist Pflicht (Name, vollständiger Pfad oder ID; bei mehrdeutigen Namen Pfad oder ID angeben, siehe list_groups). Nur übergebene Felder werden geändert, alles andere bleibt. parent verschiebt die Gruppe (Name, Pfad oder ID); parent='none' (oder 0) macht sie zu einer Gruppe der obersten Ebene. Eine Gruppe kann nicht unter sich selbst oder eine ihrer Untergruppen verschoben werden. Nummern wie bei create_group. categories ERSETZT die Sichtbarkeits-Kategorien vollständig (Namen oder IDs, nicht leer).\n\nExistiert der neue Name auf der Zielebene bereits, kommt der Fehler 'duplicate' mit den bestehenden Einträgen.\n\nAblauf: Gruppe sperren, aktuellen Stand lesen, Änderungen übernehmen, speichern und IMMER wieder entsperren (auch bei Fehlern). Danach wird nachgelesen: Ist eine Änderung nicht angekommen, kommt der Fehler 'update_not_applied' mit fields_not_applied statt ok. Die Rückgabe enthält status='updated', id, name, path, email, parent_ref, category_refs, description, phone, fax, mobile, postal_address, force_topic und updated_fields; der Gruppenkatalog wird aktualisiert.")]
    [ToolPolicy]
	    [RequiresLicense(McpLicense.Config)]
	    public async Task<object> UpdateGroup(
	        JsonElement group,
	        string? name = null,
	        string? email = null,
	        JsonElement? parent = null,
	        JsonElement[]? categories = null,
	        string? description = null,
	        string? phone = null,
	        string? fax = null,
	        string? mobile = null,
	        string? postal_address = null,
	        bool? force_topic = null)
	        => await _groupService.UpdateGroupAsync(
	            group,
	            name,
	            parent,
	            References(categories),
	            new GroupFields(email, description, phone, fax, mobile, postal_address, force_topic));

    /// <summary>
    /// Forwards the group reference as raw JSON. The description asks the client to show the group
    /// and get explicit user confirmation first. Nothing in this method enforces that; the call
    /// goes straight to the service.
    /// </summary>
    [McpServerTool(Name = "delete_group")]
    [Description("Löscht eine Gruppe endgültig.\n\nVor dem Aufruf Name/Pfad und ID anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. Hinweis an den Nutzer: Items, Filter und Signaturen, die auf die Gruppe verweisen, verlieren diese Zuordnung. group ist Pflicht (Name, vollständiger Pfad oder ID).\n\nHat die Gruppe Untergruppen, wird NICHT gelöscht, sondern der Fehler 'has_children' mit der Liste der Untergruppen geliefert — erst diese löschen oder mit update_group verschieben.\n\nAblauf: sperren, löschen, entsperren. Danach wird geprüft, ob die Gruppe wirklich weg ist; existiert sie weiter, kommt der Fehler 'delete_not_performed' statt ok. Die Rückgabe enthält status='deleted', id, name und path; der Gruppenkatalog wird aktualisiert.")]
    [ToolPolicy]
    [RequiresLicense(McpLicense.Config)]
    public async Task<object> DeleteGroup(JsonElement group)
        => await _groupService.DeleteGroupAsync(group);

    /// <summary>
    /// Read-only tool marked Mutation = false. A null query is forwarded as null, and the
    /// description says all categories are listed then. The descriptions of the create tools send
    /// clients here to find category names or IDs.
    /// </summary>
    [McpServerTool(Name = "list_categories")]
    [Description("Listet die Benutzergruppen (Kategorien) mit id, name und users (Mitglieder mit id und name).\n\nBenutzergruppen legen fest, welche Mitarbeiter eine Gruppe, einen Filter oder einen Textbaustein sehen und damit arbeiten: Wer Mitglied einer Gruppe sein soll, wird über die categories der Gruppe gesteuert. Standard ist 'Alle Mitarbeiter'. query (optional) filtert nach Namensbestandteil, Groß-/Kleinschreibung egal. Vor create_group, create_filter oder create_textblock mit categories=[...] hiermit die passenden Namen oder IDs ermitteln.")]
    [ToolPolicy(Mutation = false)]
    [RequiresLicense(McpLicense.Config)]
	    public async Task<object> ListCategories(string? query = null)
	        => await _categoryService.ListCategoriesAsync(query);
	
	    /// <summary>
	    /// Builds two criteria records from nineteen parameters. FilterCriteria holds the group,
	    /// user, topic and color references, the state, kind and priority strings, and the parsed
	    /// flags and search objects. AdvancedFilterCriteria holds the date and remind periods, the
	    /// size range and the user-field conditions. The state, kind and priority strings are
	    /// passed unchecked; this method does not compare them with allowed values. C# evaluates
	    /// arguments left to right before the call, so if any parser throws, CreateFilterAsync is
	    /// never reached and nothing is created. create_anyway comes before the Appearance result
	    /// here, which differs from the update call's positional order.
	    /// </summary>
	    [McpServerTool(Name = "create_filter")]
	    [Description("Legt einen neuen Filter (gespeicherte Suche / Ansicht) an, z.B. 'RETOUREN' für alle offenen E-Mails der Gruppe RETOUREN.\n\nFilter sind hierarchisch: parent (Name, vollständiger Pfad oder ID eines bestehenden Filters, siehe lookup_filter) legt den neuen Filter darunter an.\n\nKriterien (alle optional; verschiedene Kriterien gelten zusammen, innerhalb einer Liste genügt ein Treffer):\n- groups, users, topics, colors: Namen, Pfade oder IDs (siehe list_groups, list_users, list_topics, list_colors). Mehrdeutige Namen führen zu einem Fehler statt einer geratenen Auswahl.\n- states: open, new, question, answer, done, forward, draft, rejected.\n- kinds: email, fax, letter, message, call, appointment, task, note, contact, file.\n- priorities: lowest, low, normal, high, highest.\n- flags: Objekt mit Merkmalen als Schlüssel: true = Item MUSS das Merkmal haben, false = Item darf es NICHT haben, null = kein Kriterium, z.B. {\"escalated\": true, \"spam\": false}. Merkmale: read, deleted (= im Papierkorb, siehe set_item_trash), escalated, spam, failure, waiting, unsent, attachment, recurrence, unclassifiable, remarks.\n- search: {text, fields}: Suchtext und die Felder, in denen gesucht wird (address, subject, data, number, userFields, remarks, attachments); ohne fields wird in address, subject und data gesucht. address durchsucht alle Adressen des Items (Absender, Empfänger, CC); nur auf den Empfänger einschränken lässt sich die Suche nicht.\n- date: Zeitraum relativ zu jetzt in Tagen, {from, to, field}: negativ = Vergangenheit, positiv = Zukunft, 0 = jetzt, Kommazahlen erlaubt (0.5 = 12 Stunden). Beispiele: letzte 7 Tage {\"from\": -7, \"to\": 0}; nächste 7 Tage {\"from\": 0, \"to\": 7}; älter als 30 Tage {\"to\": -30}; from muss vor to liegen. field ist das geprüfte Datum: startDate (Datum bzw. Beginn, Standard), endDate (Ende bzw. Fälligkeit), created (erstellt), modified (geändert). Entspricht im GREYHOUND-Client 'Start- und Enddatum'.\n- remind: Zeitraum der Erinnerung, {from, to} wie bei date (ohne field), z.B. Erinnerung in den nächsten 7 Tagen {\"from\": 0, \"to\": 7}.\n- size_kb (Größe) als {min, max} in ganzen Kilobyte; beide Grenzen sind optional.\n- userfield_conditions: Liste von {field, compare, value, combine}; field ist ein benutzerdefiniertes Feld (Name oder ID, siehe list_userfields); compare: equal, notEqual, starts, notStarts, ends, notEnds, contains, notContains, greater, greaterEqual, less, lessEqual; combine (and/or, Standard and) verknüpft mit der vorherigen Bedingung; die Reihenfolge der Liste bleibt erhalten.\nUnbekannte Werte führen zu einem Fehler mit der Liste der erlaubten Werte; es wird nichts angelegt.\n\nSichtbarkeit: categories (Benutzergruppen, Namen oder IDs, siehe list_categories) steuert, wer den Filter sieht. Ohne categories sucht das Tool die Kategorie 'Alle Mitarbeiter'; fehlt sie, wird NICHT angelegt, sondern status='need_categories' mit available_categories zurückgegeben.\n\nDarstellung (optional): icon übernimmt das Symbol eines anderen Filters (Name, Pfad oder ID); icon='' entfernt es. position legt die Stelle unter den Filtern desselben übergeordneten Filters fest: \"first\", \"last\", {\"before\": Filter} oder {\"after\": Filter}; ohne position steht ein neuer Filter oben.\n\nVerhalten im GREYHOUND-Client wie bei dort angelegten Filtern: Beim Anklicken ersetzt der Filter die aktuelle Auswahl an Gruppen, Bearbeitern, Themen und Kennzeichnungen durch seine eigene (ohne eigene Liste: keine Einschränkung), und neben dem Filter werden Gesamt- und Ungelesen-Zähler angezeigt.\n\nDuplikate: Existiert der Name auf derselben Ebene bereits, liefert das Tool status='duplicate' mit den bestehenden IDs und Pfaden und legt nichts an. Mit create_anyway=true kann das Anlegen ausdrücklich erzwungen werden. Die Rückgabe enthält status='created', id, name, path, parent_ref und ALLE Kriterien als Namen (wie get_filter).")]
	    [ToolPolicy]
	    [RequiresLicense(McpLicense.Config)]
		    public async Task<object> CreateFilter(
		        string name,
		        JsonElement? parent = null,
		        JsonElement[]? categories = null,
		        JsonElement[]? groups = null,
		        JsonElement[]? users = null,
		        JsonElement[]? topics = null,
		        JsonElement[]? colors = null,
		        string[]? states = null,
		        string[]? kinds = null,
		        string[]? priorities = null,
		        JsonElement? flags = null,
		        JsonElement? search = null,
		        JsonElement? date = null,
		        JsonElement? remind = null,
		        JsonElement? size_kb = null,
		        JsonElement[]? userfield_conditions = null,
		        JsonElement? icon = null,
		        JsonElement? position = null,
		        bool create_anyway = false)
		        => await _filterService.CreateFilterAsync(
		            name,
		            parent,
		            References(categories),
		            new FilterCriteria(
		                References(groups),
		                References(users),
		                References(topics),
		                References(colors),
		                states,
		                kinds,
		                priorities,
		                AdministrationToolInputParser.Flags(flags, nameof(flags)),
		                AdministrationToolInputParser.Search(search, nameof(search))),
	            new AdvancedFilterCriteria(
	                AdministrationToolInputParser.Period(date, nameof(date), withField: true),
	                AdministrationToolInputParser.Period(remind, nameof(remind), withField: false),
	                AdministrationToolInputParser.Range(size_kb, nameof(size_kb), wholeNumbers: true),
	                AdministrationToolInputParser.UserFieldConditions(userfield_conditions, nameof(userfield_conditions))),
		            create_anyway,
		            AdministrationToolInputParser.Appearance(icon, position));

    /// <summary>
    /// Builds FilterCriteria and AdvancedFilterCriteria exactly as create_filter does, so a parsing
    /// change must be made in both methods. The difference lies in meaning: the description says a
    /// passed list replaces the stored one and an empty list removes the criterion. That depends on
    /// References keeping [] distinct from null. For example, groups=[] arrives as an empty object
    /// array, while an omitted groups arrives as null and leaves the stored value alone. There is
    /// no create_anyway, so the Appearance result follows the advanced criteria directly.
    /// </summary>
    [McpServerTool(Name = "update_filter")]
    [Description("Ändert einen bestehenden Filter: Name, übergeordneter Filter, Sichtbarkeits-Kategorien und/oder Kriterien (groups, users, topics, colors, states, kinds, priorities, flags, search, date, remind, size_kb, userfield_conditions, icon, position; Werte wie bei create_filter).\n\nfilter ist Pflicht (Name, vollständiger Pfad oder ID; siehe lookup_filter). Nur übergebene Felder werden geändert, alles andere bleibt. Jede übergebene Liste ERSETZT den bisherigen Wert vollständig; eine leere Liste entfernt das Kriterium. Soll nur ergänzt werden (z.B. 'zusätzlich Fax'), ZUERST get_filter aufrufen und die vollständige neue Liste übergeben. Ausnahmen: flags ändert nur die genannten Merkmale (null entfernt eines), alle anderen bleiben. search ohne fields behält die gespeicherten Felder; search mit text='' entfernt die Suche. Bei date und remind ändern sich nur from, to bzw. field, die übergeben werden; from=null bzw. to=null entfernt die Grenze. Bei size_kb ändert sich nur die übergebene Grenze; null oder 0 entfernt sie. parent='none' (oder 0) verschiebt auf die oberste Ebene; ein Filter kann nicht unter sich selbst oder einen seiner Unterfilter verschoben werden. categories ERSETZT die Sichtbarkeits-Kategorien (nicht leer).\n\nAblauf: Filter sperren, aktuellen Stand lesen, Änderungen übernehmen, speichern und IMMER wieder entsperren (auch bei Fehlern). Danach wird nachgelesen: Ist eine Änderung nicht angekommen, kommt der Fehler 'update_not_applied' mit fields_not_applied statt ok. Die Rückgabe enthält status='updated', alle Kriterien als Namen (wie get_filter) und updated_fields.")]
    [ToolPolicy]
	    [RequiresLicense(McpLicense.Config)]
		    public async Task<object> UpdateFilter(
		        JsonElement filter,
		        string? name = null,
		        JsonElement? parent = null,
		        JsonElement[]? categories = null,
		        JsonElement[]? groups = null,
		        JsonElement[]? users = null,
		        JsonElement[]? topics = null,
		        JsonElement[]? colors = null,
		        string[]? states = null,
		        string[]? kinds = null,
		        string[]? priorities = null,
		        JsonElement? flags = null,
		        JsonElement? search = null,
		        JsonElement? date = null,
		        JsonElement? remind = null,
		        JsonElement? size_kb = null,
		        JsonElement[]? userfield_conditions = null,
		        JsonElement? icon = null,
		        JsonElement? position = null)
		        => await _filterService.UpdateFilterAsync(
		            filter,
		            name,
		            parent,
		            References(categories),
		            new FilterCriteria(
		                References(groups),
		                References(users),
		                References(topics),
		                References(colors),
		                states,
		                kinds,
		                priorities,
		                AdministrationToolInputParser.Flags(flags, nameof(flags)),
		                AdministrationToolInputParser.Search(search, nameof(search))),
	            new AdvancedFilterCriteria(
	                AdministrationToolInputParser.Period(date, nameof(date), withField: true),
	                AdministrationToolInputParser.Period(remind, nameof(remind), withField: false),
	                AdministrationToolInputParser.Range(size_kb, nameof(size_kb), wholeNumbers: true),
	                AdministrationToolInputParser.UserFieldConditions(userfield_conditions, nameof(userfield_conditions))),
		            AdministrationToolInputParser.Appearance(icon, position));

    /// <summary>
    /// Forwards the filter reference unchanged. The description says the service refuses when
    /// sub-filters exist and checks afterwards that the filter is gone. This method only relays
    /// whichever result or exception the service produces.
    /// </summary>
    [McpServerTool(Name = "delete_filter")]
    [Description("Löscht einen Filter endgültig.\n\nVor dem Aufruf Name/Pfad und ID anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. filter ist Pflicht (Name, vollständiger Pfad oder ID; siehe lookup_filter).\n\nHat der Filter Unterfilter, wird NICHT gelöscht, sondern der Fehler 'has_children' mit der Liste der Unterfilter geliefert — erst diese löschen oder mit update_filter verschieben.\n\nAblauf: sperren, löschen, entsperren. Danach wird geprüft, ob der Filter wirklich weg ist; existiert er weiter, kommt der Fehler 'delete_not_performed' statt ok. Die Rückgabe enthält status='deleted', id, name und path.")]
    [ToolPolicy]
    [RequiresLicense(McpLicense.Config)]
    public async Task<object> DeleteFilter(JsonElement filter)
        => await _filterService.DeleteFilterAsync(filter);

    /// <summary>
    /// Read-only (Mutation = false) and forwards the reference alone. The description presents its
    /// output as the same shape update_filter accepts. That is why clients are told to call it
    /// before adding to or shrinking a list, since update_filter replaces lists whole.
    /// </summary>
    [McpServerTool(Name = "get_filter")]
    [Description("Liest einen Filter mit allen Kriterien.\n\nfilter ist Pflicht (Name, vollständiger Pfad oder ID; siehe lookup_filter). Die Rückgabe enthält id, name, path, parent_ref, categories, groups, users, topics, colors (jeweils als Liste mit id und name), states, kinds, priorities (als Namen), flags (Merkmal → true/false; auch interne Merkmale, die im GREYHOUND-Client gesetzt wurden), search ({text, fields} oder null), date ({from, to, field} oder null; to_field nur, wenn Beginn und Ende verschiedene Datumsfelder prüfen), remind ({from, to} oder null), size_kb ({min, max} oder null) und userfield_conditions — in derselben Form, die update_filter erwartet. Zusätzlich (nur lesend): replaces_selection (für welche Listen der Filter beim Anklicken die Auswahl ersetzt: groups, users, topics, colors; fehlende werden mit der aktuellen Auswahl kombiniert) counts (total, unread: angezeigte Zähler), has_icon und position ({index, count, after, before}: Stelle unter den Filtern desselben übergeordneten Filters, index 1 = oben; after und before nennen die Nachbarn mit id und name). Vor einer Änderung, die eine Liste nur ergänzen oder verkleinern soll, immer zuerst get_filter aufrufen.")]
    [ToolPolicy(Mutation = false)]
    [RequiresLicense(McpLicense.Config)]
    public async Task<object> GetFilter(JsonElement filter)
        => await _filterService.GetFilterAsync(filter);

    /// <summary>
    /// name and data_type are required strings. Everything else is optional and packed into
    /// UserFieldProperties in the order data_type, description, kinds, visible, condition, values,
    /// recognition, read_only, highlight. recognition is the only JSON input and goes through
    /// AdministrationToolInputParser.Recognition under the name "recognition". The rest, including
    /// visible and data_type, are passed as given, and allowed values are checked outside this
    /// method. create_anyway is forwarded separately from the properties record.
    /// </summary>
    [McpServerTool(Name = "create_userfield")]
    [Description("Legt ein neues benutzerdefiniertes Feld an (z.B. 'Retourennummer' für E-Mails).\n\nname und data_type sind Pflicht. data_type: string, integer (ganze Zahl, 64 Bit), boolean, dateTime, float, currency, list. Bei list sind values die Auswahlwerte (Liste von Texten in der gewünschten Reihenfolge; ein leerer Eintrag ergibt eine leere Auswahl). kinds legt fest, für welche Arten das Feld gilt: email, fax, letter, message, call, appointment, task, note, contact, file, user. visible: yes (Standard) oder no. condition macht das Feld nur unter einer Bedingung sichtbar, Form Feldname=Wert oder Feldname=Wert1, Wert2 (z.B. 'Belegtyp=Rechnung, Gutschrift'; bei Ja/Nein-Feldern -1 für ja); visible='no' zusammen mit condition ist ein Fehler. recognition ({regex, match, remove_chars}, optional) erkennt den Wert automatisch im Text des Items: regex ist der reguläre Ausdruck, match legt fest, welcher Teil übernommen wird ($0 = ganzer Treffer, Standard; $1 = erste Gruppe), remove_chars sind Zeichen, die danach entfernt werden. Optional: description, read_only, highlight.\n\nUnbekannte Werte führen zu einem Fehler mit der Liste der erlaubten Werte; es wird nichts angelegt. Existiert ein Feld mit gleichem Namen, liefert das Tool status='duplicate' und legt nichts an; mit create_anyway=true kann das Anlegen erzwungen werden. Nach dem Anlegen wird der Feldkatalog aktualisiert (set_item_userfield kennt das Feld sofort). Die Rückgabe enthält status='created', id, name, description, data_type, kinds, visible, condition, values, recognition, read_only und highlight.")]
    [ToolPolicy]
    [RequiresLicense(McpLicense.Config)]
    public async Task<object> CreateUserfield(
        string name,
        string data_type,
        string? description = null,
        string[]? kinds = null,
        string? visible = null,
        string? condition = null,
        string[]? values = null,
        JsonElement? recognition = null,
        bool? read_only = null,
        bool? highlight = null,
        bool create_anyway = false)
        => await _userFieldService.CreateUserFieldAsync(
            name,
            new UserFieldProperties(
                data_type,
                description,
                kinds,
                visible,
                condition,
                values,
                AdministrationToolInputParser.Recognition(recognition, nameof(recognition)),
                read_only,
                highlight),
            create_anyway);

    /// <summary>
    /// Reuses UserFieldProperties, but data_type is nullable here, so the record can carry null for
    /// "leave the type unchanged". name is a separate argument, which lets a rename happen without
    /// touching the properties. read_only and highlight are bool?, so false stays distinct from
    /// omitted. The description warns that changing data_type can make stored values unusable. This
    /// method forwards the new type without asking.
    /// </summary>
    [McpServerTool(Name = "update_userfield")]
    [Description("Ändert ein bestehendes benutzerdefiniertes Feld: Name, Datentyp, Beschreibung, Arten, Sichtbarkeit, Bedingung, Auswahlwerte, automatische Erkennung, Schreibschutz und/oder Hervorhebung (Werte wie bei create_userfield).\n\nuserfield ist Pflicht (Name oder ID, siehe list_userfields). Nur übergebene Felder werden geändert. kinds und values ERSETZEN die bisherigen Werte vollständig. condition='' entfernt die Bedingung (das Feld ist dann sichtbar, außer bei visible='no'). Bei recognition ändern sich nur die übergebenen Teile. Achtung: Ein geänderter data_type kann bestehende Werte unbrauchbar machen — vorher beim Nutzer nachfragen.\n\nSystemfelder schützen einzelne Eigenschaften: Ist eine übergebene Eigenschaft geschützt, wird NICHTS geändert und der Fehler 'field_protected' mit protected_fields geliefert.\n\nAblauf: Feld sperren, aktuellen Stand lesen, Änderungen übernehmen, speichern und IMMER wieder entsperren (auch bei Fehlern). Danach wird nachgelesen: Ist eine Änderung nicht angekommen, kommt der Fehler 'update_not_applied' mit fields_not_applied statt ok. Die Rückgabe enthält status='updated', id, name, description, data_type, kinds, visible, condition, values, recognition, read_only, highlight und updated_fields; der Feldkatalog wird aktualisiert.")]
    [ToolPolicy]
    [RequiresLicense(McpLicense.Config)]
    public async Task<object> UpdateUserfield(
        JsonElement userfield,
        string? name = null,
        string? data_type = null,
        string? description = null,
        string[]? kinds = null,
        string? visible = null,
        string? condition = null,
        string[]? values = null,
        JsonElement? recognition = null,
        bool? read_only = null,
        bool? highlight = null)
        => await _userFieldService.UpdateUserFieldAsync(
            userfield,
            name,
            new UserFieldProperties(
                data_type,
                description,
                kinds,
                visible,
                condition,
                values,
                AdministrationToolInputParser.Recognition(recognition, nameof(recognition)),
                read_only,
                highlight));

    /// <summary>
    /// Forwards the field reference. The description says stored item values of the field are
    /// deleted too and protected system fields are refused. Both are decided by the service, not
    /// here.
    /// </summary>
    [McpServerTool(Name = "delete_userfield")]
    [Description("Löscht ein benutzerdefiniertes Feld endgültig, einschließlich der in Items gespeicherten Werte dieses Feldes.\n\nVor dem Aufruf Name und ID anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. userfield ist Pflicht (Name oder ID, siehe list_userfields). Geschützte Systemfelder werden nicht gelöscht (Fehler 'field_protected').\n\nAblauf: sperren, löschen, entsperren. Danach wird geprüft, ob das Feld wirklich weg ist; existiert es weiter, kommt der Fehler 'delete_not_performed' statt ok. Die Rückgabe enthält status='deleted', id und name; der Feldkatalog wird aktualisiert.")]
    [ToolPolicy]
    [RequiresLicense(McpLicense.Config)]
    public async Task<object> DeleteUserfield(JsonElement userfield)
        => await _userFieldService.DeleteUserFieldAsync(userfield);

    /// <summary>
    /// TextBlockContent is filled in the order subject, content, keywords, shortcut, auto_text. All
    /// five may be null. A null content is forwarded as is, which the description says produces an
    /// empty block used as a folder. parent and the category references follow the same raw-JSON
    /// and References handling as the group and filter tools.
    /// </summary>
    [McpServerTool(Name = "create_textblock")]
    [Description("Legt einen neuen Textbaustein an (z.B. Antwortvorlage 'Retoure eingegangen').\n\nTextbausteine sind hierarchisch: parent (Name, vollständiger Pfad oder ID, siehe list_textblocks) legt den Baustein in diesem Ordner an. Ohne content entsteht ein leerer Baustein, der als Ordner dient. content ist HTML oder Klartext: HTML wird unverändert gespeichert und die Klartext-Fassung daraus abgeleitet; Klartext wird mit GREYHOUND-Zeilenumbrüchen (CRLF) gespeichert und die HTML-Fassung daraus erzeugt (Zeilenumbrüche werden zu <br>). Platzhalter wie [$User.FormattedName] bleiben in beiden Fassungen erhalten. Optional: subject (Betreff), keywords (Suchbegriffe), shortcut (Kürzel), auto_text.\n\nSichtbarkeit: categories (Benutzergruppen, Namen oder IDs, siehe list_categories) steuert, wer den Baustein sieht. Ohne categories sucht das Tool die Kategorie 'Alle Mitarbeiter'; fehlt sie, wird NICHT angelegt, sondern status='need_categories' mit available_categories zurückgegeben.\n\nDuplikate: Existiert der Name auf derselben Ebene bereits, liefert das Tool status='duplicate' und legt nichts an; mit create_anyway=true kann das Anlegen erzwungen werden. Die Rückgabe enthält status='created', id, name, path, parent_ref, category_refs und subject.")]
    [ToolPolicy]
    [RequiresLicense(McpLicense.Config)]
    public async Task<object> CreateTextblock(
        string name,
        JsonElement? parent = null,
        JsonElement[]? categories = null,
        string? subject = null,
        string? content = null,
        string? keywords = null,
        string? shortcut = null,
        string? auto_text = null,
        bool create_anyway = false)
        => await _textBlockService.CreateTextBlockAsync(
            name,
            parent,
            References(categories),
            new TextBlockContent(subject, content, keywords, shortcut, auto_text),
            create_anyway);

    /// <summary>
    /// Same content record as create_textblock but without create_anyway. The first argument
    /// identifies the block to change. Null members mean "unchanged" according to the description.
    /// A non-null content is described as replacing both the HTML and the plain-text version.
    /// parent='none' or 0 is passed through as raw JSON, and the service reads it as a move to the
    /// top level.
    /// </summary>
    [McpServerTool(Name = "update_textblock")]
    [Description("Ändert einen bestehenden Textbaustein: Name, Ordner, Sichtbarkeits-Kategorien, Betreff, Inhalt, Suchbegriffe, Kürzel und/oder auto_text.\n\ntextblock ist Pflicht (Name, vollständiger Pfad oder ID, siehe list_textblocks). Nur übergebene Felder werden geändert; content ersetzt beide Fassungen (HTML und Klartext, wie bei create_textblock). parent verschiebt den Baustein; parent='none' (oder 0) verschiebt auf die oberste Ebene, aber nicht unter sich selbst oder einen enthaltenen Baustein. categories ERSETZT die Sichtbarkeits-Kategorien (nicht leer). Das Lesen zählt nicht als Verwendung.\n\nAblauf: Baustein sperren, aktuellen Stand lesen, Änderungen übernehmen, speichern und IMMER wieder entsperren (auch bei Fehlern). Danach wird nachgelesen: Ist eine Änderung nicht angekommen, kommt der Fehler 'update_not_applied' mit fields_not_applied statt ok. Die Rückgabe enthält status='updated', id, name, path, parent_ref, category_refs, subject und updated_fields.")]
    [ToolPolicy]
    [RequiresLicense(McpLicense.Config)]
    public async Task<object> UpdateTextblock(
        JsonElement textblock,
        string? name = null,
        JsonElement? parent = null,
        JsonElement[]? categories = null,
        string? subject = null,
        string? content = null,
        string? keywords = null,
        string? shortcut = null,
        string? auto_text = null)
        => await _textBlockService.UpdateTextBlockAsync(
            textblock,
            name,
            parent,
            References(categories),
            new TextBlockContent(subject, content, keywords, shortcut, auto_text));

    /// <summary>
    /// Forwards the text block reference. The description says the service refuses when the block
    /// still contains other blocks.
    /// </summary>
    [McpServerTool(Name = "delete_textblock")]
    [Description("Löscht einen Textbaustein endgültig.\n\nVor dem Aufruf Name/Pfad und ID anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. textblock ist Pflicht (Name, vollständiger Pfad oder ID, siehe list_textblocks).\n\nEnthält der Baustein (als Ordner) weitere Bausteine, wird NICHT gelöscht, sondern der Fehler 'has_children' mit der Liste geliefert — erst diese löschen oder mit update_textblock verschieben.\n\nAblauf: sperren, löschen, entsperren. Danach wird geprüft, ob der Baustein wirklich weg ist; existiert er weiter, kommt der Fehler 'delete_not_performed' statt ok. Die Rückgabe enthält status='deleted', id, name und path.")]
    [ToolPolicy]
    [RequiresLicense(McpLicense.Config)]
    public async Task<object> DeleteTextblock(JsonElement textblock)
        => await _textBlockService.DeleteTextBlockAsync(textblock);

    /// <summary>
    /// Read-only (Mutation = false). include_content defaults to false, so content is returned only
    /// on request. Clients are told to read it this way before update_signature, because that tool
    /// replaces content whole.
    /// </summary>
    [McpServerTool(Name = "list_signatures")]
    [Description("Listet die Signaturen mit id, name, kinds und groups (Gruppenzuordnungen mit default_for; id 0 'Systemstandard' = Standard für alle Gruppen).\n\nquery (optional) filtert nach Namensbestandteil, Groß-/Kleinschreibung egal. include_content=true liefert zusätzlich content (HTML, sonst Klartext) — vor einer inhaltlichen Änderung mit update_signature zuerst lesen und den geänderten Inhalt vollständig übergeben. Vor update_signature oder delete_signature hiermit Name und ID ermitteln.")]
    [ToolPolicy(Mutation = false)]
    [RequiresLicense(McpLicense.Config)]
	    public async Task<object> ListSignatures(string? query = null, bool include_content = false)
	        => await _signatureService.ListSignaturesAsync(query, include_content);
	
	    /// <summary>
	    /// content is a required non-nullable string here, unlike in update_signature. groups is an
	    /// array of JSON objects of the form {group, default_for} and is parsed by GroupAssignments
	    /// under the name "groups". It does not go through References, because each entry carries
	    /// more than a bare reference. The description says every kind listed in default_for must
	    /// also appear in kinds. That check is not made here.
	    /// </summary>
	    [McpServerTool(Name = "create_signature")]
	    [Description("Legt eine neue Signatur an (z.B. E-Mail-Signatur für die Gruppe RETOUREN).\n\nname und content sind Pflicht. content ist HTML oder Klartext: HTML wird unverändert gespeichert und die Klartext-Fassung daraus abgeleitet; Klartext wird mit GREYHOUND-Zeilenumbrüchen (CRLF) gespeichert und die HTML-Fassung daraus erzeugt (Zeilenumbrüche werden zu <br>). Platzhalter wie [$User.FormattedName] bleiben in beiden Fassungen erhalten. kinds legt fest, für welche Arten die Signatur verwendet werden kann: email, fax, letter, message, call, appointment, task, note, contact, file.\n\ngroups ordnet die Signatur Gruppen zu: jeder Eintrag ist ein Objekt {group, default_for}, z.B. {\"group\": \"RETOUREN\", \"default_for\": [\"email\"]}; group ist Name, Pfad oder ID (siehe list_groups), default_for (Arten wie bei kinds, optional) macht die Signatur für diese Arten zur Standard-Signatur der Gruppe; jede Art in default_for muss auch in kinds der Signatur enthalten sein, sonst kommt ein Fehler. Mehrdeutige Gruppennamen führen zu einem Fehler statt einer geratenen Auswahl.\n\nExistiert eine Signatur mit gleichem Namen, liefert das Tool status='duplicate' und legt nichts an; mit create_anyway=true kann das Anlegen erzwungen werden. Die Rückgabe enthält status='created', id, name, kinds und groups.")]
	    [ToolPolicy]
	    [RequiresLicense(McpLicense.Config)]
	    public async Task<object> CreateSignature(
	        string name,
	        string content,
	        string[]? kinds = null,
	        JsonElement[]? groups = null,
	        bool create_anyway = false)
	        => await _signatureService.CreateSignatureAsync(
	            name,
	            new SignatureContent(
	                content,
	                kinds,
	                AdministrationToolInputParser.GroupAssignments(groups, nameof(groups))),
	            create_anyway);
	
	    /// <summary>
	    /// Builds the same SignatureContent as create_signature, with content nullable so it can be
	    /// left unchanged. kinds and groups are described as full replacements. A null groups
	    /// reaches GroupAssignments as null, and what it returns for null decides whether the
	    /// existing assignments survive.
	    /// </summary>
	    [McpServerTool(Name = "update_signature")]
	    [Description("Ändert eine bestehende Signatur: Name, Inhalt, Arten und/oder Gruppenzuordnungen (Werte wie bei create_signature).\n\nsignature ist Pflicht (Name oder ID, siehe list_signatures). Nur übergebene Felder werden geändert; content ersetzt beide Fassungen (HTML und Klartext, wie bei create_signature). kinds und groups ERSETZEN die bisherigen Werte vollständig — sollen nur Zuordnungen ergänzt werden, zuerst list_signatures aufrufen und die vollständige neue Liste übergeben.\n\nAblauf: Signatur sperren, aktuellen Stand lesen, Änderungen übernehmen, speichern und IMMER wieder entsperren (auch bei Fehlern). Danach wird nachgelesen: Ist eine Änderung nicht angekommen, kommt der Fehler 'update_not_applied' mit fields_not_applied statt ok. Die Rückgabe enthält status='updated', id, name, kinds, groups und updated_fields.")]
	    [ToolPolicy]
	    [RequiresLicense(McpLicense.Config)]
	    public async Task<object> UpdateSignature(
	        JsonElement signature,
	        string? name = null,
	        string? content = null,
	        string[]? kinds = null,
	        JsonElement[]? groups = null)
	        => await _signatureService.UpdateSignatureAsync(
	            signature,
	            name,
	            new SignatureContent(
	                content,
	                kinds,
	                AdministrationToolInputParser.GroupAssignments(groups, nameof(groups))));
	
	    /// <summary>
	    /// Forwards the signature reference. The description warns that groups using the signature
	    /// as their default lose that default.
	    /// </summary>
	    [McpServerTool(Name = "delete_signature")]
	    [Description("Löscht eine Signatur endgültig.\n\nVor dem Aufruf Name und ID anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. Hinweis an den Nutzer: Gruppen, für die sie Standard-Signatur ist, haben danach keine Standard-Signatur mehr. signature ist Pflicht (Name oder ID, siehe list_signatures).\n\nAblauf: sperren, löschen, entsperren. Danach wird geprüft, ob die Signatur wirklich weg ist; existiert sie weiter, kommt der Fehler 'delete_not_performed' statt ok. Die Rückgabe enthält status='deleted', id und name.")]
	    [ToolPolicy]
	    [RequiresLicense(McpLicense.Config)]
	    public async Task<object> DeleteSignature(JsonElement signature)
	        => await _signatureService.DeleteSignatureAsync(signature);
	
	    /// <summary>
	    /// Read-only (Mutation = false) with three independent optional filters. group is raw JSON
	    /// (name, path or ID), kind is one string, not an array, and query is a name fragment. All
	    /// three are forwarded unchanged along with include_content, and the service applies them.
	    /// </summary>
	    [McpServerTool(Name = "list_templates")]
	    [Description("Listet die Vorlagen (Briefpapier/Layout für Briefe, Faxe, E-Mails usw.) mit id, name, kinds und groups (Gruppenzuordnungen mit default_for; id 0 'Systemstandard' = Standard für alle Gruppen, bleibt bei update_template erhalten).\n\nOhne Filter werden alle Vorlagen geliefert. include_content=true liefert zusätzlich first_page, next_page und content (jeweils HTML, sonst Klartext); das ist die Vorlage für eigene Seiten mit der Layout-Regel #document (z.B. query='Standardvorlage'). Optional filtern: query (Namensbestandteil), group (Name, Pfad oder ID, siehe list_groups) liefert nur Vorlagen, die dieser Gruppe zugeordnet sind; kind (EINE Art: email, fax, letter, message, call, appointment, task, note, contact, file) nur Vorlagen, deren kinds diese Art enthalten. Vor update_template oder delete_template hiermit Name und ID ermitteln.")]
	    [ToolPolicy(Mutation = false)]
	    [RequiresLicense(McpLicense.Config)]
	    public async Task<object> ListTemplates(
	        JsonElement? group = null,
	        string? kind = null,
	        string? query = null,
	        bool include_content = false)
	        => await _templateService.ListTemplatesAsync(group, kind, query, include_content);
	
	    /// <summary>
	    /// TemplateContent is filled in the order kinds, parsed group assignments, font_name,
	    /// font_size, paragraph_size, first_page, next_page, content. The two sizes are long? so an
	    /// omitted size stays null and the service can apply its own default. The description gives
	    /// level 2 as the default font size. The three page parts are plain strings; the described
	    /// rule that first_page and next_page must keep the #document layout rule is not checked in
	    /// this method.
	    /// </summary>
	    [McpServerTool(Name = "create_template")]
	    [Description("Legt eine neue Vorlage an (Briefpapier/Layout).\n\nname ist Pflicht. Eine Vorlage besteht aus drei Teilen: erste Seite (first_page), Folgeseiten (next_page) und Inhalt (content). Jeder Teil ist HTML oder Klartext; HTML wird unverändert gespeichert und die Klartext-Fassung daraus abgeleitet, Klartext wird mit GREYHOUND-Zeilenumbrüchen (CRLF) gespeichert und die HTML-Fassung daraus erzeugt. first_page und next_page müssen HTML sein und die Layout-Regel #document der Standardvorlage behalten, sonst kommt ein Fehler; die Standardseite liefert list_templates(query='Standardvorlage', include_content=true). Wer nur den Inhalt ändern will, lässt sie weg. Optional: font_name, font_size (Schriftgrößenstufe wie im GREYHOUND-Client, Standard 2 = 10 pt), paragraph_size. Ohne Angaben entsteht die GREYHOUND-Standardvorlage für DIN A4 (Tahoma, Stufe 2). kinds legt fest, für welche Arten die Vorlage verwendet werden kann: email, fax, letter, message, call, appointment, task, note, contact, file.\n\ngroups ordnet die Vorlage Gruppen zu: jeder Eintrag ist ein Objekt {group, default_for}, z.B. {\"group\": \"RETOUREN\", \"default_for\": [\"letter\"]}; group ist Name, Pfad oder ID, default_for (optional) macht die Vorlage für diese Arten zur Standard-Vorlage der Gruppe; jede Art in default_for muss auch in kinds der Vorlage enthalten sein, sonst kommt ein Fehler. Mehrdeutige Gruppennamen führen zu einem Fehler statt einer geratenen Auswahl.\n\nExistiert eine Vorlage mit gleichem Namen, liefert das Tool status='duplicate' und legt nichts an; mit create_anyway=true kann das Anlegen erzwungen werden. Die Rückgabe enthält status='created', id, name, kinds, groups, font_name, font_size und paragraph_size.")]
	    [ToolPolicy]
	    [RequiresLicense(McpLicense.Config)]
	    public async Task<object> CreateTemplate(
	        string name,
	        string[]? kinds = null,
	        JsonElement[]? groups = null,
	        string? font_name = null,
	        long? font_size = null,
	        long? paragraph_size = null,
	        string? first_page = null,
	        string? next_page = null,
	        string? content = null,
	        bool create_anyway = false)
	        => await _templateService.CreateTemplateAsync(
	            name,
	            new TemplateContent(
	                kinds,
	                AdministrationToolInputParser.GroupAssignments(groups, nameof(groups)),
	                font_name,
	                font_size,
	                paragraph_size,
	                first_page,
	                next_page,
	                content),
	            create_anyway);
	
	    /// <summary>
	    /// Uses the same TemplateContent construction as create_template, so both must change
	    /// together. Each page part is nullable on its own, which lets a call replace only
	    /// first_page and leave next_page and content as null. The description says the system
	    /// default assignment survives a replacement of groups. That is handled by the service,
	    /// because only the parsed assignments are passed from here.
	    /// </summary>
	    [McpServerTool(Name = "update_template")]
	    [Description("Ändert eine bestehende Vorlage: Name, Arten, Gruppenzuordnungen, Schrift, Absatzgröße und/oder einzelne Inhaltsteile (Werte wie bei create_template).\n\ntemplate ist Pflicht (Name oder ID, siehe list_templates). Nur übergebene Felder werden geändert; jeder Inhaltsteil (z.B. nur first_page) wird einzeln ersetzt (HTML und Klartext, wie bei create_template), alle anderen Teile bleiben unverändert. kinds und groups ERSETZEN die bisherigen Werte vollständig (die Systemstandard-Zuordnung bleibt erhalten) — sollen nur Zuordnungen ergänzt werden, zuerst list_templates aufrufen und die vollständige neue Liste übergeben. Für eine inhaltliche Änderung den bisherigen Teil mit list_templates(include_content=true) lesen.\n\nAblauf: Vorlage sperren, aktuellen Stand lesen, Änderungen übernehmen, speichern und IMMER wieder entsperren (auch bei Fehlern). Danach wird nachgelesen: Ist eine Änderung nicht angekommen, kommt der Fehler 'update_not_applied' mit fields_not_applied statt ok. Die Rückgabe enthält status='updated', id, name, kinds, groups, font_name, font_size, paragraph_size und updated_fields.")]
	    [ToolPolicy]
	    [RequiresLicense(McpLicense.Config)]
	    public async Task<object> UpdateTemplate(
	        JsonElement template,
	        string? name = null,
	        string[]? kinds = null,
	        JsonElement[]? groups = null,
	        string? font_name = null,
	        long? font_size = null,
	        long? paragraph_size = null,
	        string? first_page = null,
	        string? next_page = null,
	        string? content = null)
	        => await _templateService.UpdateTemplateAsync(
	            template,
	            name,
	            new TemplateContent(
	                kinds,
	                AdministrationToolInputParser.GroupAssignments(groups, nameof(groups)),
	                font_name,
	                font_size,
	                paragraph_size,
	                first_page,
	                next_page,
	                content));
	
	    /// <summary>
	    /// Forwards the template reference. The description warns that groups using this template
	    /// as their default lose it.
	    /// </summary>
	    [McpServerTool(Name = "delete_template")]
	    [Description("Löscht eine Vorlage endgültig.\n\nVor dem Aufruf Name und ID anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. Hinweis an den Nutzer: Gruppen, für die sie Standard-Vorlage ist, haben danach keine Standard-Vorlage mehr. template ist Pflicht (Name oder ID, siehe list_templates).\n\nAblauf: sperren, löschen, entsperren. Danach wird geprüft, ob die Vorlage wirklich weg ist; existiert sie weiter, kommt der Fehler 'delete_not_performed' statt ok. Die Rückgabe enthält status='deleted', id und name.")]
	    [ToolPolicy]
	    [RequiresLicense(McpLicense.Config)]
	    public async Task<object> DeleteTemplate(JsonElement template)
	        => await _templateService.DeleteTemplateAsync(template);
	
		    /// <summary>
		    /// Turns a JSON array of references into an object array for the service methods, whose
		    /// signatures are not typed to JsonElement. A null input gives null, so omitted
		    /// parameters stay omitted. An empty array gives an empty array, and update tools rely
		    /// on that to tell "remove" apart from "keep".
		    /// </summary>
		    private static object[]? References(JsonElement[]? values)
    {
        // Cast<object> boxes each JsonElement without inspecting it. A mix like ["Sales", 12]
        // becomes two boxed elements, one string-valued and one number-valued, and telling names
        // from IDs is left to the service.
        return values?.Cast<object>().ToArray();
    }
}
