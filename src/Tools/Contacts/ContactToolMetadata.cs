/*
 * Holds the fixed text and JSON Schemas for five contact tools: list correspondence, search,
 * create, update and delete. The German description constants tell the calling model how to use
 * each tool, how to phrase searches and how to present the results. The Schemas dictionary maps
 * each tool name to its parsed input schema. A tool's description and its schema entry describe
 * the same inputs, so a change to one usually needs the matching change in the other.
 */
using System.Text.Json;

namespace Greyhound.Mcp.Tools.Contacts;

/// <summary>
/// Static holder with no state besides the Schemas dictionary, which the type initializer builds
/// once. The string members are const, so C# copies their values into every assembly that
/// references them at compile time; a text change only reaches those assemblies once they are
/// rebuilt.
/// </summary>
public static class ContactToolMetadata
{
    /// <summary>
    /// Description for list_correspondence_with_contact, laid out as blocks separated by blank
    /// lines. It covers the two modes, the search syntax, the server-side result cap, the search_in
    /// field names and the card layout. The modes must match the mode enum in the schema: search is
    /// capped by the server, and history returns every item linked to one contact. The card rules
    /// turn on counts. With 1 to 4 items each one is shown as a card; with 5 or more a single table
    /// is used. More than 3 remarks shows only the last 3, and relative times are used only for
    /// items under 7 days old.
    /// </summary>
    public const string ListCorrespondenceWithContactDescription =
        "Korrespondenz zu einem Kontakt — ZWEI getrennte Mechanismen über 'mode':\n\n"
        + "mode='search' (DEFAULT): normale VOLLTEXTSUCHE über den Suchindex, nur im Adressfeld und mit der VOLLEN Adresse/dem vollen Begriff (z.B. 'info@musterfirma.example', NICHT nur 'info'). Wie im GREYHOUND-Client durch den Server-Cap (MaxSearchResults) begrenzt → NICHT garantiert vollständig ('truncated':true = Cap erreicht). Findet die Suche dabei einen gepflegten KONTAKT, wird im Ergebnis 'contact_found' + 'history_offer' gesetzt — biete dem Nutzer dann an, die vollständige Historie via mode='history' zu laden (NICHT automatisch tun).\n\n"
        + "mode='history': reine KONTAKTHISTORIE über ContactRef = 100% ALLER dem Kontakt zugeordneten Elemente (auch Telefonnotizen/Faxe/Tasks), KEIN Cap, vollständig. Setzt voraus, dass zum Begriff genau ein Kontakt existiert (Kontakte sind in GREYHOUND selten gepflegt). Kein Kontakt → keine Historie ('contact':null).\n\n"
        + "WANN WAS: Fragt der Nutzer allgemein nach Korrespondenz/„wer hatte Kontakt\" → mode='search' (schnell, präzise). Fragt er EXPLIZIT nach der vollständigen Kontakt-/Vorgangshistorie ODER willst du nach einem Treffer das history_offer einlösen → mode='history' DIREKT (ohne vorherige Volltextsuche).\n\n"
        + "Akzeptiert E-Mail-Adresse (bevorzugt, präzise) oder Name.\n\n"
        + "AUSGABE-RICHTLINIE: Pro Item die Vorgangsnummer (Feld 'number') mitzeigen; 'found_via' (address_search / contact_ref) als kleinen Zuverlässigkeits-Hinweis."
        + "SUCHSYNTAX (gilt für den 'search'-Parameter, empirisch gegen die GREYHOUND-API validiert):\n"
        + "- Wortsuche, **mindestens 3 Zeichen** und **maximal 30 Zeichen** pro Begriff. Ab dem 31. Zeichen wird abgeschnitten.\n"
        + "- Case-insensitiv.\n"
        + "- Wildcard '*' nur am Wortende erlaubt, einmal pro Begriff (z.B. 'lindner*' findet 'Lindner', 'Lindnermann'; 'li*er' und '*lindner' sind ungültig).\n"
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
        + "Beispiel: search='musterhaus.example', search_in=['address'] findet nur Items mit dieser Domain im Adressfeld (nicht im Body, Betreff etc.).\n\n"
        + "\n\nCARD-AUSGABE (zentrale Regel für die Antwort an den Nutzer):\n"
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
    /// Description for search_contacts. Its first part is specific to contacts. The default search
    /// fields are address plus remarks, and a purely numeric term such as 100234 also searches user
    /// fields. The result keys are count, truncated and contacts. After that comes the same search
    /// syntax, server cap and search_in text used in the correspondence description. The two copies
    /// are separate literals, so editing one leaves the other unchanged. The example values for
    /// kinds, such as email, phone and mobile, should stay within the enum declared for kinds in
    /// the search_contacts schema.
    /// </summary>
    public const string SearchContactsDescription =
        "Sucht GREYHOUND-Kontakte nach Name, Firma, E-Mail-Adresse, Telefonnummer oder Werten in benutzerdefinierten Feldern und gibt die Comlinks (E-Mail, Telefon, Mobilnummer, Postadresse) zurueck.\n\n"
        + "Typische Use Cases:\n"
        + "- 'Finde die E-Mail-Adresse der Firma Mueller' -> query='Mueller', kinds=['email']\n"
        + "- 'Was ist die Telefonnummer von Schmidt?' -> query='Schmidt', kinds=['phone','mobile']\n"
        + "- 'Gibt es einen Kontakt fuer support@beispiel.de?' -> query='support@beispiel.de'\n"
        + "- 'Welcher Kontakt hat Kundennummer 100234?' -> query='100234' (rein numerischer Begriff durchsucht automatisch auch benutzerdefinierte Felder)\n\n"
        + "FELD-EINGRENZUNG ('search_in') - WICHTIG fuer gute Treffer:\n"
        + "Steuert, in welchen Feldern gesucht wird (gleiches Vokabular wie list_items: address, subject, data, number, user_fields, remarks, attachments).\n"
        + "- Default (search_in weglassen) = Adresse + Anmerkungen. Richtig fuer Namen, Firmen, E-Mail-Adressen und Telefonnummern.\n"
        + "- Vermutest Du den Begriff in einem benutzerdefinierten Feld (Kundennummer, Tags, Kundenbetreuer, ERP-ID o.ae.), setze search_in=['address','user_fields','remarks'].\n"
        + "- Rein numerische Begriffe (Kundennummer/Telefon) ziehen user_fields automatisch hinzu.\n"
        + "- WICHTIG: user_fields NICHT pauschal als Default - Felder wie 'Kundenbetreuer' sind bei fast allen Kontakten gefuellt und blaehen eine Namenssuche massiv auf (ein Betreuer-Name liefert dann hunderte irrelevante Treffer).\n"
        + "- Bei 0 Treffern breiter suchen (mehr Felder, Wildcard '*'); bei zu vielen / offensichtlich falschen Treffern enger auf search_in=['address'].\n\n"
        + "Gibt pro Kontakt zurueck: Name, Vorname, Nachname, Firma, Comlinks (kind, category, value, preferred).\n\n"
        + "RUECKGABE: 'count', 'truncated', 'contacts'. Bei truncated=true gibt es mehr Treffer als zurueckgegeben - den Nutzer darauf hinweisen und eine engere Suche (search_in, zusaetzliche Begriffe) anbieten.\n\n"
        + "SUCHSYNTAX (gilt für den 'search'-Parameter, empirisch gegen die GREYHOUND-API validiert):\n"
        + "- Wortsuche, **mindestens 3 Zeichen** und **maximal 30 Zeichen** pro Begriff. Ab dem 31. Zeichen wird abgeschnitten.\n"
        + "- Case-insensitiv.\n"
        + "- Wildcard '*' nur am Wortende erlaubt, einmal pro Begriff (z.B. 'lindner*' findet 'Lindner', 'Lindnermann'; 'li*er' und '*lindner' sind ungültig).\n"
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
        + "Beispiel: search='musterhaus.example', search_in=['address'] findet nur Items mit dieser Domain im Adressfeld (nicht im Body, Betreff etc.).\n\n";

    /// <summary>
    /// Description for create_contact. The required inputs it names match the create_contact
    /// schema: group is required, and anyOf demands at least one of firstname, lastname or company.
    /// The birthday and url rules match the date and uri formats there. The rule allowing at most
    /// one preferred entry per channel type appears only in this text, because the schema cannot
    /// express that constraint. The result fields it lists are ok, item_id, kind set to contact,
    /// and name. Callers read that list as the reply's contract.
    /// </summary>
    public const string CreateContactDescription =
        "Erstellt einen GREYHOUND-Kontakt mit kontakt-spezifischen Feldern.\n\n"
        + "Pflicht: group sowie mindestens eines von firstname, lastname oder company. birthday muss YYYY-MM-DD sein, url eine absolute HTTP(S)-URL.\n\n"
        + "Kommunikationsdaten werden getrennt als emails, phones, mobile_numbers, faxes und addresses übergeben. Jeder Eintrag unterstützt category (none, business, private, invoice, supplier) und preferred. Pro Typ darf höchstens ein Eintrag preferred=true sein.\n\n"
        + "Die Rückgabe enthält ok, item_id, kind='contact' und name.";

    /// <summary>
    /// Description for update_contact. It sets the merge rules: omitted fields stay as they are, a
    /// given channel list replaces only its own type, and an empty list clears that type. The
    /// clear_fields names listed here are the same seven values as the clear_fields enum in the
    /// schema. The text also tells the caller that a system lock may remain after the update. It
    /// says to wait the returned retry_after_seconds, 90, before retrying after error 902. The 90
    /// is only text here, so a different value in the reply would not update this description.
    /// </summary>
    public const string UpdateContactDescription =
        "Aktualisiert einen bestehenden GREYHOUND-Kontakt.\n\n"
        + "Nicht gesetzte skalare Felder und Kommunikations-Typen bleiben unverändert. Eine gesetzte Kommunikations-Liste ersetzt ausschließlich ihren eigenen Typ; eine leere Liste entfernt alle Werte dieses Typs. clear_fields entfernt gezielt firstname, lastname, company, salutation, title, birthday oder url. Ein Feld darf nicht gleichzeitig gesetzt und gelöscht werden.\n\n"
        + "Das Tool prüft den Item-Typ, sperrt den Kontakt, merged das vollständige Item und sendet im finally ein Unlock. GREYHOUND kann den Kontakt danach zur internen Verarbeitung erneut als Benutzer 'system' sperren. Die Rückgabe setzt deshalb processing_lock_may_persist=true und retry_after_seconds=90; bei Error 902 nicht sofort wiederholen, sondern nach dieser Wartezeit erneut versuchen.";

    /// <summary>
    /// Description for delete_contact. It asks the caller to show the contact name and id and to
    /// get explicit user confirmation before calling. It also names the three outcomes the reply
    /// can report: ok, the delete_not_performed error when the contact still exists unchanged, and
    /// permanently_deleted false with moved_to_trash true when the contact went to the trash. These
    /// are plain strings, so the reply keys they name must be kept in step with whatever builds the
    /// reply.
    /// </summary>
    public const string DeleteContactDescription =
        "Löscht einen GREYHOUND-Kontakt endgültig und unwiderruflich.\n\n"
        + "Vor dem Aufruf Kontaktname und contact_id anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. Das Tool verweigert die Löschung, wenn die ID nicht zu einem Kontakt gehört.\n\n"
        + "Nach dem Löschen wird der Kontakt erneut gelesen. Existiert er unverändert weiter (z.B. weil endgültiges Löschen auf dem Server deaktiviert ist), kommt der Fehler 'delete_not_performed' statt ok zurück. Wurde er nur in den Papierkorb verschoben, enthält die Antwort permanently_deleted=false und moved_to_trash=true.";

    public static IReadOnlyDictionary<string, JsonElement> Schemas { get; } = new Dictionary<string, JsonElement>(StringComparer.Ordinal)
    {
        ["list_correspondence_with_contact"] = JsonDocument.Parse("""{"type":"object","required":["name_or_email"],"properties":{"name_or_email":{"type":"string","description":"E-Mail-Adresse (bevorzugt) oder Name. Bei E-Mail IMMER die volle Adresse."},"mode":{"type":"string","enum":["search","history"],"default":"search","description":"\u0027search\u0027 = Adressfeld-Volltextsuche (Index, Cap); \u0027history\u0027 = ContactRef-Kontakthistorie (100%, kein Cap)."},"limit":{"type":"integer","default":50,"description":"Cap NUR für die Index-Suche (mode=\u0027search\u0027). Die Kontakthistorie (mode=\u0027history\u0027) ist NICHT gedeckelt."},"include_body_snippet":{"type":"boolean","default":true,"description":"300-Zeichen Plain-Text-Snippet pro Item. Default true (Snippet ist günstig und macht Listen verständlich). Bei großen Listen mit über 10 Items für Token-Effizienz auf false setzen — dann liefert das Tool nur die Metadaten. Lokale Hard-Kürzung auf 300 Zeichen ist garantiert, egal wie groß der Server-Inhalt ist. Kosten: günstig."},"include_full_body":{"type":"boolean","default":false,"description":"Ungekürzter Plain-Text-Body statt Snippet. Nur bei expliziter User-Anfrage wie \u0027zeig mir den vollen Inhalt\u0027. Triggert pro Item einen zusätzlichen RpcItems_Get. Kosten: mittel-hoch (besonders bei vielen Items)."},"include_html":{"type":"boolean","default":false,"description":"HTML-Variante zusätzlich zum Text. Nur sinnvoll mit include_full_body=true. Use Case: User will Tabellen, Bilder oder Formatierung sehen. Standard text-only ist sonst klarer und kompakter. Kosten: hoch (verdoppelt den Body-Output)."},"include_remarks":{"type":"boolean","default":true,"description":"Anmerkungen-Array (\u0027remarks\u0027) pro Item. Default true, weil günstig und für Vorgangs-Verständnis wichtig (Bearbeitungsnotizen, Regel-Aktionen). Kosten: günstig (meist leer oder nur wenige Einträge)."},"include_user_fields":{"type":"boolean","default":false,"description":"Vollständige UserFields-Liste mit Status, Beschreibung, Notizen pro Item. Triggert pro Item einen zusätzlichen RpcItems_Get. Nur bei expliziter Anfrage nach Belegdaten, klassifizierten Feldern etc. Kosten: hoch (~50 Felder × ~150 Bytes)."},"include_kind_specific":{"type":"boolean","default":false,"description":"Kind-spezifische Properties: bei E-Mail CC/BCC, Message-ID, Reply-To, Envelope-To; bei Contact/Appointment/Task die jeweiligen Detailfelder. Der ROHE E-Mail-Header ist NICHT enthalten (separat via include_raw_header). Triggert pro Item RpcItems_Get. Nur bei explizitem Detail-Wunsch. Kosten: mittel-hoch."},"include_raw_header":{"type":"boolean","default":false,"description":"Rohen E-Mail-Header-Blob zusätzlich ausgeben (nur mit include_kind_specific wirksam). Default false — der Header ist groß (oft mehrere KB) und für die allermeisten Aktionen (Zählen, Suchen, Status/Thema setzen, Listen) NICHT nötig; From/To/CC/BCC/Message-ID/Reply-To/Date/Subject liegen bereits strukturiert vor. Nur true bei Zustellungs-/Spam-/Authentifizierungs-Analyse (Received-Kette, DKIM/ARC/SPF, X-Header)."},"include_all_recipients":{"type":"boolean","default":false,"description":"Standard false: \u0027recipients_count\u0027 kommt IMMER mit; die Empfängerliste selbst wird bei \u003e10 Empfängern (Rundmails) automatisch auf eine kurze Stichprobe gekürzt (\u0027recipients_truncated\u0027:true), damit sehr große Verteiler das Kontextfenster nicht sprengen. Nur auf true setzen, wenn die VOLLSTÄNDIGE Empfängerliste wirklich gebraucht wird. Kosten: bei Rundmails hoch."}}}""").RootElement.Clone(),
        ["search_contacts"] = JsonDocument.Parse("""{"type":"object","required":["query"],"properties":{"query":{"type":"string","description":"Suchbegriff: Name, Firma, E-Mail oder Telefonnummer (min. 3 Zeichen)"},"limit":{"type":"integer","default":20,"description":"Maximale Trefferzahl (Default 20)"},"kinds":{"type":"array","items":{"type":"string","enum":["email","fax","address","phone","mobile"]},"description":"Comlink-Typen filtern. Nicht gesetzt = alle zurueckgeben."},"search_in":{"type":"array","items":{"type":"string","enum":["address","subject","data","number","user_fields","remarks","attachments"]},"description":"Suchfelder eingrenzen (siehe FELD-EINGRENZUNG in der Beschreibung). Weglassen = Default Adresse + Anmerkungen, numerischer Assist auf user_fields."}}}""").RootElement.Clone(),
        ["create_contact"] = JsonDocument.Parse("""{"type":"object","required":["group"],"anyOf":[{"required":["firstname"]},{"required":["lastname"]},{"required":["company"]}],"properties":{"group":{"type":"string","description":"Gruppenname oder numerische ID als Text."},"firstname":{"type":"string"},"lastname":{"type":"string"},"company":{"type":"string"},"salutation":{"type":"string"},"title":{"type":"string"},"birthday":{"type":"string","format":"date"},"url":{"type":"string","format":"uri"},"emails":{"$ref":"#/$defs/channels"},"phones":{"$ref":"#/$defs/channels"},"mobile_numbers":{"$ref":"#/$defs/channels"},"faxes":{"$ref":"#/$defs/channels"},"addresses":{"$ref":"#/$defs/addresses"}},"$defs":{"channel":{"type":"object","required":["value"],"properties":{"value":{"type":"string","minLength":1},"category":{"type":"string","enum":["none","business","private","invoice","supplier"],"default":"none"},"preferred":{"type":"boolean","default":false}}},"channels":{"type":"array","items":{"$ref":"#/$defs/channel"}},"address":{"type":"object","anyOf":[{"required":["street"]},{"required":["house_number"]},{"required":["postal_code"]},{"required":["city"]},{"required":["state"]},{"required":["country"]},{"required":["supplement"]}],"properties":{"street":{"type":"string"},"house_number":{"type":"string"},"postal_code":{"type":"string"},"city":{"type":"string"},"state":{"type":"string"},"country":{"type":"string"},"supplement":{"type":"string"},"category":{"type":"string","enum":["none","business","private","invoice","supplier"],"default":"none"},"preferred":{"type":"boolean","default":false}}},"addresses":{"type":"array","items":{"$ref":"#/$defs/address"}}}}""").RootElement.Clone(),
        ["update_contact"] = JsonDocument.Parse("""{"type":"object","required":["contact_id"],"properties":{"contact_id":{"type":"integer","minimum":1},"group":{"oneOf":[{"type":"string"},{"type":"integer"}]},"firstname":{"type":"string"},"lastname":{"type":"string"},"company":{"type":"string"},"salutation":{"type":"string"},"title":{"type":"string"},"birthday":{"type":"string","format":"date"},"url":{"type":"string","format":"uri"},"emails":{"$ref":"#/$defs/channels"},"phones":{"$ref":"#/$defs/channels"},"mobile_numbers":{"$ref":"#/$defs/channels"},"faxes":{"$ref":"#/$defs/channels"},"addresses":{"$ref":"#/$defs/addresses"},"clear_fields":{"type":"array","uniqueItems":true,"items":{"type":"string","enum":["firstname","lastname","company","salutation","title","birthday","url"]}}},"$defs":{"channel":{"type":"object","required":["value"],"properties":{"value":{"type":"string","minLength":1},"category":{"type":"string","enum":["none","business","private","invoice","supplier"],"default":"none"},"preferred":{"type":"boolean","default":false}}},"channels":{"type":"array","items":{"$ref":"#/$defs/channel"}},"address":{"type":"object","anyOf":[{"required":["street"]},{"required":["house_number"]},{"required":["postal_code"]},{"required":["city"]},{"required":["state"]},{"required":["country"]},{"required":["supplement"]}],"properties":{"street":{"type":"string"},"house_number":{"type":"string"},"postal_code":{"type":"string"},"city":{"type":"string"},"state":{"type":"string"},"country":{"type":"string"},"supplement":{"type":"string"},"category":{"type":"string","enum":["none","business","private","invoice","supplier"],"default":"none"},"preferred":{"type":"boolean","default":false}}},"addresses":{"type":"array","items":{"$ref":"#/$defs/address"}}}}""").RootElement.Clone(),
        ["delete_contact"] = JsonDocument.Parse("""{"type":"object","required":["contact_id"],"properties":{"contact_id":{"type":"integer","minimum":1}}}""").RootElement.Clone()
    };
}
