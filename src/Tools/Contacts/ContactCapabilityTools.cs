/*
 * Exposes contact operations as MCP server tools: listing correspondence for a contact, searching
 * contacts, and creating, updating and deleting a contact. The class keeps no state of its own.
 * Each tool method is a single expression that forwards its arguments to the injected read service
 * or contact mutation service and returns that service's task unchanged. Create and update first
 * turn their JSON channel and address arguments into typed arrays through ContactToolInputParser,
 * so malformed input fails before the mutation service is called. The tool descriptions are built
 * from shared constant text blocks, and that text is what the assistant reads about search syntax
 * and output formatting.
 */
using System.ComponentModel;
using System.Text.Json;
using Greyhound.Mcp.Services;
using ModelContextProtocol.Server;

namespace Greyhound.Mcp.Tools.Contacts;

/// <summary>
/// The attribute marks the class so the MCP SDK can find its tool methods. Both services arrive
/// through the primary constructor, so the class works with whatever implementations the host
/// registers for IReadService and ContactMutationService.
/// </summary>
[McpServerToolType]
public sealed class ContactCapabilityTools(IReadService readService, ContactMutationService contactMutationService)
{
    /// <summary>
    /// This has to be a const because attribute arguments must be compile-time constants.
    /// Concatenating literals folds into one constant, which lets the block be appended inside the
    /// Description attributes of both list_correspondence_with_contact and search_contacts. Nothing
    /// in this class reads the text, so editing it changes only what the assistant is told, not how
    /// any call behaves. The block ends with a blank line, which separates it from text appended
    /// after it, such as CardOutputDocumentation.
    /// </summary>
    private const string SearchSyntaxDocumentation =
        "SUCHSYNTAX (gilt für den 'search'-Parameter, empirisch gegen die GREYHOUND-API validiert):\n"
        + "- Wortsuche, **mindestens 3 Zeichen** und **maximal 30 Zeichen** pro Begriff. Ab dem 31. Zeichen wird abgeschnitten.\n"
        + "- Case-insensitiv.\n"
        + "- Wildcard '*' nur am Wortende erlaubt, einmal pro Begriff (z.B. 'brenner*' findet 'Brenner', 'Brennermann'; 'br*er' und '*brenner' sind ungültig).\n"
        + "- Trennzeichen (. - @ _) zerlegen Wörter automatisch in einzelne Tokens.\n\n"
        + "OPERATOREN — alle mit Whitespace-Regeln, die kritisch sind:\n"
        + "- **AND** (alle Begriffe müssen vorkommen):\n"
        + "    'Rechnung Mai'  (implizit, Leerzeichen)\n"
        + "    'Rechnung +Mai' (mit Plus-Operator)\n"
        + "    'Rechnung und Mai' / 'Rechnung and Mai' (Wort-Synonyme)\n"
        + "- **OR** (mindestens ein Begriff muss vorkommen):\n"
        + "    'Abgesagt | Meeting' (Pipe, ZWINGEND mit Leerzeichen davor UND danach)\n"
        + "    'Abgesagt oder Meeting' / 'Abgesagt or Meeting' (Wort-Synonyme)\n"
        + "    !! 'Abgesagt|Meeting' ohne Leerzeichen liefert 0 Treffer — das '|' wird zum Wortbestandteil, nicht zum Operator.\n"
        + "- **NOT** (Begriff darf nicht vorkommen):\n"
        + "    'Meeting - Abgesagt' (Minus, ZWINGEND mit Leerzeichen davor UND danach)\n"
        + "    'Meeting not Abgesagt' / 'Meeting nicht Abgesagt' (Wort-Synonyme)\n"
        + "    !! 'Meeting -Abgesagt' (Minus klebt am Wort) wirkt als AND, nicht als NOT.\n"
        + "    !! NOT funktioniert nur kombiniert mit positivem Begriff — '- Lieferschein' alleine liefert nichts.\n"
        + "- Operatoren lassen sich kombinieren: 'hardwareshop + gmbh - Angebot' findet Items mit 'hardwareshop' und 'gmbh', aber ohne 'Angebot'.\n\n"
        + "BESONDERHEIT DMS-BELEGNUMMERN:\n"
        + "Belegnummern wie 'RE-3564754' (zwei Buchstaben + Minus + fortlaufende Nummer) werden im Index doppelt abgelegt — sowohl als '3564754' als auch als 'RE3564754'. Suche nach 'RE-3*' oder 'RE3*' findet die Rechnung; reines 'RE*' ist zu kurz (3-Zeichen-Mindestlänge unterschritten nach Token-Zerlegung).\n\n"
        + "Für OR-Suchen IMMER das Pipe-Pattern verwenden statt mehrere parallele Tool-Calls — das ist effizienter und vermeidet Token-Verschwendung.\n\n"
        + "DB-CAP DER VOLLTEXTSUCHE (wichtig zu verstehen, nicht automatisch detektierbar):\n"
        + "Die GREYHOUND-Datenbank-Volltextsuche ist serverseitig auf einen 'MaxSearchResults'-Wert limitiert (default 1024, per Admin/GCC erhöhbar — z.B. auf 4096). Der konkrete Wert lässt sich über das Tool 'get_server_info' (Highlight 'max_search_results') abfragen und kann auch dem User mitgeteilt werden, wenn er danach fragt.\n"
        + "Server-Reihenfolge: (1) Volltext-Index findet alle Treffer → (2) Cap auf MaxSearchResults → (3) User-Permissions reduzieren (Gruppenrechte, Topic-Zugriff) → (4) Filter aus diesem API-Call (states, users, date_range etc.).\n"
        + "Konsequenz: Die zurückgegebene Trefferzahl liegt fast immer DEUTLICH unter dem Cap, weil Schritt 3 und 4 schon vorher reduzieren. Das macht den Cap aus den Tool-Ergebnissen NICHT erkennbar — es kann bei generischen Suchbegriffen unbemerkt zuschlagen ('Phantom-Lücke'). Empfehlung: Bei generischen Suchbegriffen, die potenziell viele tausend Treffer im Gesamtsystem haben (z.B. häufige Domains, kurze Wörter, generische Begriffe), den User vorsorglich darauf hinweisen, dass die Ergebnisse durch das Server-Cap unvollständig sein könnten, und engere Suchbegriffe / zusätzliche Filter (Datums-Range, Topic, Gruppe) anbieten.\n\n"
        + "FELD-EINGRENZUNG ('search_in'):\n"
        + "Bestimmt, in welchen Item-Feldern gesucht wird. Default (weglassen) = alle Felder.\n"
        + "Mögliche Werte (entsprechen den Häkchen im GREYHOUND-Webclient-Suchfeld):\n"
        + "  - 'address'     → Adresse (E-Mail/Telefon des Absenders & Empfängers)\n"
        + "  - 'subject'     → Betreff\n"
        + "  - 'data'        → Body / Hauptinhalt des Items\n"
        + "  - 'number'      → Vorgangsnummer (z.B. 'D-0000000109-10')\n"
        + "  - 'user_fields' → Benutzerdefinierte Felder\n"
        + "  - 'remarks'     → Anmerkungen\n"
        + "  - 'attachments' → Dateinamen der Anhänge\n"
        + "Beispiel: search='beispiel-software.example', search_in=['address'] findet nur Items mit dieser Domain im Adressfeld (nicht im Body, Betreff etc.).\n\n";

    /// <summary>
    /// Holds the output-formatting rules for the assistant, and in this class it is appended only
    /// to the list_correspondence_with_contact description. It opens with two newlines so it starts
    /// as its own paragraph. It refers to tools and result fields by their string names (for
    /// example get_attachment_thumbnail, start_date, truncated), so if any of those names change,
    /// this text has to be edited to match.
    /// </summary>
    private const string CardOutputDocumentation =
        "\n\nCARD-AUSGABE (zentrale Regel für die Antwort an den Nutzer):\n"
        + "Bei 1 bis 4 Items rendere JEDES Item als Markdown-Card nach folgender Vorlage. Ab 5 Items stattdessen eine kompakte Tabelle (Spalten: Vorgang | Datum | Kind | Absender | Betreff).\n\n"
        + "Card-Vorlage (Markdown, exakt diese Struktur):\n"
        + "```\n"
        + "---\n"
        + "📧 **<Vorgangsnummer>**   ·   <relative Zeit basierend auf start_date, z.B. 'vor 2 Std.'>\n"
        + "### <Betreff>\n"
        + "**Von:** <Absender>   ·   **An:** <Empfänger oder 'mich'>   ·   🕒 <start_date als DD.MM.YYYY HH:MM>\n"
        + "<Priorität-Badge: nur wenn 'high' oder 'highest' — '🔴 Hoch' bzw. '🚨 Dringend'>\n\n"
        + "> <Inhalts-Snippet, max. ~300 Zeichen, 3-4 Zeilen, als Blockquote>\n\n"
        + "<Anmerkungs-Block — siehe unten, nur wenn 'remarks' nicht leer>\n\n"
        + "<Attachment-Vorschau-Block — siehe unten, nur wenn Anhänge vorhanden>\n\n"
        + "[→ In GREYHOUND öffnen](<deeplink>)\n"
        + "```\n\n"
        + "Kind-Icon-Mapping: email=📧, fax=📠, letter=✉\uFE0F, message=💬, call=📞, appointment=📅, task=✅, note=📝, contact=👤, file=📎.\n\n"
        + "ANMERKUNGS-BLOCK (wenn 'remarks' im Item nicht leer):\n"
        + "- Format: `💬 **N Anmerkungen:**` gefolgt von einer kompakten Auflistung pro Anmerkung im Stil `· <DD.MM. HH:MM> · <author>: <text, max. 200 Zeichen>` (Blockquote).\n"
        + "- Bei mehr als 3 Anmerkungen: nur die letzten 3 zeigen und mit '_… N weitere_' abschließen.\n"
        + "- Regel-Anmerkungen (source='rule') visuell schwächer markieren (z.B. kursiv).\n\n"
        + "ATTACHMENT-VORSCHAU (nur im Card-Modus, also 1-4 Items):\n"
        + "- Wenn das Item Anhänge hat (Bilder, PDFs, Office-Dokumente) UND das Item selbst eine sinnvolle   Vorschau hat (Brief/Fax/Email mit Inhalt), rufe `get_attachment_thumbnail` mit der item_id und   size=128 auf und bette das Ergebnis als Inline-Bild ein:\n"
        + "  `![Vorschau](data:image/jpeg;base64,<base64>)`\n"
        + "- Darunter: `📎 <N> Anhänge: <name1> · <name2> · …` (max. 3 Dateinamen, dann '…').\n"
        + "- Keine Thumbnails laden, wenn der User explizit nur Metadaten/Liste angefragt hat.\n\n"
        + "Zeit-Formatierung: Verwende standardmäßig 'start_date' (Datum von, Absender-Sicht). Konvertiere zu lokaler Zeit und zeige HH:MM in der Card. 'Relative Zeit' nur wenn <7 Tage alt, sonst Datum. Fallback wenn 'start_date' fehlt (sollte selten passieren): 'created'.\n\n"
        + "Wichtig: Diese Card-Optik gilt für list_items, get_item, get_thread, list_correspondence_with_contact. Bei Truncation ('truncated': true) am Ende einen Hinweis ergänzen: '_Hinweis: <X> weitere Treffer — `limit` erhöhen oder Filter verfeinern._'";

    /// <summary>
    /// Holds the primary-constructor parameter for the lifetime of the instance. Only the two read
    /// tools, list_correspondence_with_contact and search_contacts, go through it.
    /// </summary>
    private readonly IReadService _readService = readService;
    /// <summary>
    /// Used only by the create, update and delete tools. No method calls both services, so a single
    /// tool call never mixes reads and writes at this level.
    /// </summary>
    private readonly ContactMutationService _contactMutationService = contactMutationService;

    /// <summary>
    /// Parameter names are snake_case to match the names the description tells the assistant to
    /// use. The mode is passed on as a raw string and interpreted by the read service. Snippet
    /// length and public URLs are not offered to the assistant: the read service sets them itself.
    /// </summary>
    [McpServerTool(Name = "list_correspondence_with_contact")]
    [Description(
        "Korrespondenz zu einem Kontakt — ZWEI getrennte Mechanismen über 'mode':\n\n"
        + "mode='search' (DEFAULT): normale VOLLTEXTSUCHE über den Suchindex, nur im Adressfeld und mit der VOLLEN Adresse/dem vollen Begriff (z.B. 'info@musterfirma.example', NICHT nur 'info'). Wie im GREYHOUND-Client durch den Server-Cap (MaxSearchResults) begrenzt → NICHT garantiert vollständig ('truncated':true = Cap erreicht). Findet die Suche dabei einen gepflegten KONTAKT, wird im Ergebnis 'contact_found' + 'history_offer' gesetzt — biete dem Nutzer dann an, die vollständige Historie via mode='history' zu laden (NICHT automatisch tun).\n\n"
        + "mode='history': reine KONTAKTHISTORIE über ContactRef = 100% ALLER dem Kontakt zugeordneten Elemente (auch Telefonnotizen/Faxe/Tasks), KEIN Cap, vollständig. Setzt voraus, dass zum Begriff genau ein Kontakt existiert (Kontakte sind in GREYHOUND selten gepflegt). Kein Kontakt → keine Historie ('contact':null).\n\n"
        + "WANN WAS: Fragt der Nutzer allgemein nach Korrespondenz/„wer hatte Kontakt\" → mode='search' (schnell, präzise). Fragt er EXPLIZIT nach der vollständigen Kontakt-/Vorgangshistorie ODER willst du nach einem Treffer das history_offer einlösen → mode='history' DIREKT (ohne vorherige Volltextsuche).\n\n"
        + "Akzeptiert E-Mail-Adresse (bevorzugt, präzise) oder Name.\n\n"
        + "AUSGABE-RICHTLINIE: Pro Item die Vorgangsnummer (Feld 'number') mitzeigen; 'found_via' (address_search / contact_ref) als kleinen Zuverlässigkeits-Hinweis."
        + SearchSyntaxDocumentation
        + CardOutputDocumentation)]
    public Task<object?> ListCorrespondence(
        string name_or_email,
        string mode = "search",
        int limit = 50,
        bool include_body_snippet = true,
        bool include_full_body = false,
        bool include_html = false,
        bool include_remarks = true,
        bool include_user_fields = false,
        bool include_kind_specific = false,
        bool include_raw_header = false,
        bool include_all_recipients = false)
        => _readService.ListCorrespondenceAsync(
            name_or_email,
            mode,
            limit,
            new ReadDetailOptions(
                IncludeFullBody: include_full_body,
                IncludeHtml: include_html,
                IncludeRemarks: include_remarks,
                IncludeUserFields: include_user_fields,
                IncludeKindSpecific: include_kind_specific,
                IncludeRawHeader: include_raw_header,
                IncludeAllRecipients: include_all_recipients,
                IncludeBodySnippet: include_body_snippet));

    /// <summary>
    /// An omitted query becomes the empty string before it reaches the read service, so the service
    /// always receives a non-null string. kinds and search_in pass through untouched and may be
    /// null; the description defines null search_in as address plus remarks. limit defaults to 20
    /// and is not range-checked here. For example, query='100234' with nothing else set goes
    /// through as ("100234", 20, null, null). The description promises that numeric terms also
    /// search user_fields, but that is not done in this method.
    /// </summary>
    [McpServerTool(Name = "search_contacts")]
    [Description(@"Sucht GREYHOUND-Kontakte nach Name, Firma, E-Mail-Adresse, Telefonnummer oder Werten in benutzerdefinierten Feldern und gibt die Comlinks (E-Mail, Telefon, Mobilnummer, Postadresse) zurueck.

Typische Use Cases:
- 'Finde die E-Mail-Adresse der Firma Mueller' -> query='Mueller', kinds=['email']
- 'Was ist die Telefonnummer von Schmidt?' -> query='Schmidt', kinds=['phone','mobile']
- 'Gibt es einen Kontakt fuer support@beispiel.de?' -> query='support@beispiel.de'
- 'Welcher Kontakt hat Kundennummer 100234?' -> query='100234' (rein numerischer Begriff durchsucht automatisch auch benutzerdefinierte Felder)

FELD-EINGRENZUNG ('search_in') - WICHTIG fuer gute Treffer:
Steuert, in welchen Feldern gesucht wird (gleiches Vokabular wie list_items: address, subject, data, number, user_fields, remarks, attachments).
- Default (search_in weglassen) = Adresse + Anmerkungen. Richtig fuer Namen, Firmen, E-Mail-Adressen und Telefonnummern.
- Vermutest Du den Begriff in einem benutzerdefinierten Feld (Kundennummer, Tags, Kundenbetreuer, ERP-ID o.ae.), setze search_in=['address','user_fields','remarks'].
- Rein numerische Begriffe (Kundennummer/Telefon) ziehen user_fields automatisch hinzu.
- WICHTIG: user_fields NICHT pauschal als Default - Felder wie 'Kundenbetreuer' sind bei fast allen Kontakten gefuellt und blaehen eine Namenssuche massiv auf (ein Betreuer-Name liefert dann hunderte irrelevante Treffer).
- Bei 0 Treffern breiter suchen (mehr Felder, Wildcard '*'); bei zu vielen / offensichtlich falschen Treffern enger auf search_in=['address'].

Gibt pro Kontakt zurueck: Name, Vorname, Nachname, Firma, Comlinks (kind, category, value, preferred).

RUECKGABE: 'count', 'truncated', 'contacts'. Bei truncated=true gibt es mehr Treffer als zurueckgegeben - den Nutzer darauf hinweisen und eine engere Suche (search_in, zusaetzliche Begriffe) anbieten.

"
        + SearchSyntaxDocumentation)]
    public Task<object?> SearchContacts(
        string? query = null,
        int limit = 20,
        string[]? kinds = null,
        string[]? search_in = null)
        => _readService.SearchContactsAsync(query ?? "", limit, kinds, search_in);

    /// <summary>
    /// Builds a CreateContactRequest positionally, so the argument order must match the record's
    /// constructor. The parser calls run left to right while the request is being built. Because
    /// this method is not async, a malformed emails value throws ArgumentException straight from
    /// the call instead of returning a faulted task, and phones and the later lists are never
    /// parsed. None of the rules in the description are checked here: required group, at least one
    /// name field, the birthday format, the absolute URL and the single preferred entry per type.
    /// The values go into the request exactly as received.
    /// </summary>
    [McpServerTool(Name = "create_contact")]
    [Description(@"Erstellt einen GREYHOUND-Kontakt mit kontakt-spezifischen Feldern.

Pflicht: group sowie mindestens eines von firstname, lastname oder company. birthday muss YYYY-MM-DD sein, url eine absolute HTTP(S)-URL.

Kommunikationsdaten werden getrennt als emails, phones, mobile_numbers, faxes und addresses übergeben. Jeder Eintrag unterstützt category (none, business, private, invoice, supplier) und preferred. Pro Typ darf höchstens ein Eintrag preferred=true sein.

Die Rückgabe enthält ok, item_id, kind='contact' und name.")]
    [ToolPolicy]
    public Task<IReadOnlyDictionary<string, object?>> CreateContact(
        string group,
        string? firstname = null,
        string? lastname = null,
        string? company = null,
        string? salutation = null,
        string? title = null,
        string? birthday = null,
        string? url = null,
        JsonElement? emails = null,
        JsonElement? phones = null,
        JsonElement? mobile_numbers = null,
        JsonElement? faxes = null,
        JsonElement? addresses = null)
        => _contactMutationService.CreateContactAsync(new CreateContactRequest(
            group,
            firstname,
            lastname,
            company,
            salutation,
            title,
            birthday,
            url,
            ContactToolInputParser.Channels(emails, nameof(emails)),
            ContactToolInputParser.Channels(phones, nameof(phones)),
            ContactToolInputParser.Channels(mobile_numbers, nameof(mobile_numbers)),
            ContactToolInputParser.Channels(faxes, nameof(faxes)),
            ContactToolInputParser.Addresses(addresses, nameof(addresses))));

    /// <summary>
    /// A null optional argument means leave that field unchanged, and the parser keeps the
    /// distinction the description depends on. An omitted channel list stays null, while [] or the
    /// string "[]" becomes an empty array, which the description defines as removing all values of
    /// that type. group is typed object? rather than string like in create_contact, so whatever
    /// shape the client sends is forwarded without conversion. clear_fields is passed through as
    /// given. This method does not check for a field that is both set and cleared, and it does
    /// nothing with locking.
    /// </summary>
    [McpServerTool(Name = "update_contact")]
    [Description(@"Aktualisiert einen bestehenden GREYHOUND-Kontakt.

Nicht gesetzte skalare Felder und Kommunikations-Typen bleiben unverändert. Eine gesetzte Kommunikations-Liste ersetzt ausschließlich ihren eigenen Typ; eine leere Liste entfernt alle Werte dieses Typs. clear_fields entfernt gezielt firstname, lastname, company, salutation, title, birthday oder url. Ein Feld darf nicht gleichzeitig gesetzt und gelöscht werden.

Das Tool prüft den Item-Typ, sperrt den Kontakt, merged das vollständige Item und sendet im finally ein Unlock. GREYHOUND kann den Kontakt danach zur internen Verarbeitung erneut als Benutzer 'system' sperren. Die Rückgabe setzt deshalb processing_lock_may_persist=true und retry_after_seconds=90; bei Error 902 nicht sofort wiederholen, sondern nach dieser Wartezeit erneut versuchen.")]
    [ToolPolicy]
    public Task<IReadOnlyDictionary<string, object?>> UpdateContact(
        long contact_id,
        object? group = null,
        string? firstname = null,
        string? lastname = null,
        string? company = null,
        string? salutation = null,
        string? title = null,
        string? birthday = null,
        string? url = null,
        JsonElement? emails = null,
        JsonElement? phones = null,
        JsonElement? mobile_numbers = null,
        JsonElement? faxes = null,
        JsonElement? addresses = null,
        string[]? clear_fields = null)
        => _contactMutationService.UpdateContactAsync(new UpdateContactRequest(
            contact_id,
            group,
            firstname,
            lastname,
            company,
            salutation,
            title,
            birthday,
            url,
            ContactToolInputParser.Channels(emails, nameof(emails)),
            ContactToolInputParser.Channels(phones, nameof(phones)),
            ContactToolInputParser.Channels(mobile_numbers, nameof(mobile_numbers)),
            ContactToolInputParser.Channels(faxes, nameof(faxes)),
            ContactToolInputParser.Addresses(addresses, nameof(addresses)),
            clear_fields));

    /// <summary>
    /// The confirmation step in the description is something the assistant is asked to do. The
    /// method itself only forwards the id to DeleteContactAsync. Destructive = true on ToolPolicy
    /// is the only marker here that sets this tool apart from create_contact and update_contact.
    /// Whatever result the service produces, such as the delete_not_performed error or
    /// moved_to_trash, comes back to the caller unchanged.
    /// </summary>
    [McpServerTool(Name = "delete_contact")]
    [Description(@"Löscht einen GREYHOUND-Kontakt endgültig und unwiderruflich.

Vor dem Aufruf Kontaktname und contact_id anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. Das Tool verweigert die Löschung, wenn die ID nicht zu einem Kontakt gehört.

Nach dem Löschen wird der Kontakt erneut gelesen. Existiert er unverändert weiter (z.B. weil endgültiges Löschen auf dem Server deaktiviert ist), kommt der Fehler 'delete_not_performed' statt ok zurück. Wurde er nur in den Papierkorb verschoben, enthält die Antwort permanently_deleted=false und moved_to_trash=true.")]
    [ToolPolicy(Destructive = true)]
    public Task<IReadOnlyDictionary<string, object?>> DeleteContact(long contact_id)
        => _contactMutationService.DeleteContactAsync(contact_id);
}
