/*
 * Exposes item queries as MCP server tools. Each public method is an expression-bodied
 * pass-through: it maps the tool's snake_case arguments onto a call on the injected IReadService
 * and returns that call's Task<object> unchanged, with no post-processing. ListItems and
 * CountItems both build an ItemFilter, converting dates, user-field filters and ordering through
 * ItemToolInputs. GetItem and GetThread both build a positional ReadDetailOptions. The long
 * Description strings are the guidance text the client reads, so editing them changes how callers
 * use the tools, not how the server behaves. The only state is the service reference, and the
 * tools need no particular call order.
 */
using System.ComponentModel;
using Greyhound.Mcp.Services;
using Greyhound.Mcp.Tools.Inputs;
using ModelContextProtocol.Server;

namespace Greyhound.Mcp.Tools.Items;

/// <summary>
/// Item-Operationen als Capability — Lese-Tools für Item-Listen, Einzel-Items, Vorgänge,
/// exakte Zählungen und Erinnerungen.
/// </summary>
[McpServerToolType]
public sealed class ItemCapabilityTools
{
    /// <summary>
    /// This is the only state the class holds. It is assigned once in the constructor and is
    /// readonly, and every tool method delegates to it, so each result comes entirely from this
    /// service.
    /// </summary>
    private readonly IReadService _readService;

    /// <summary>
    /// The read service is supplied through this constructor, and nothing is validated here. A null
    /// service would surface only later, when a tool method calls through the field.
    /// </summary>
    public ItemCapabilityTools(IReadService readService)
    {
        _readService = readService;
    }

    /// <summary>
    /// Every filter parameter is optional. Most are passed straight into ItemFilter, and a null
    /// means that filter is left unset. Four arguments are converted first by ItemToolInputs:
    /// date_range, user_field_filters, order_by and order_direction. For example,
    /// order_by="modified" with order_direction="asc" reaches the filter only as whatever
    /// ToOrderField and ToDescending return. Fields is always ItemFieldSet.Summary. With all
    /// defaults, a call asks for the body snippet and remarks but no full body, HTML, user fields,
    /// kind-specific data, raw header or full recipient list. CountItems builds the same ItemFilter
    /// but fixes those flags and the StartDate-descending order itself.
    /// </summary>
    [McpServerTool(Name = "list_items")]
    [Description(@"Universelles Listen-Tool für GREYHOUND-Items mit semantischen Filtern.

Filter-Hilfen:
- 'meine' / 'mir zugewiesen' / 'die mir gehören' → users=['me'] (filtert auf den Bearbeiter = eingeloggter User). 'me' wird zur User-ID aufgelöst; ist sie nicht ermittelbar, kommt ein Fehler (KEIN stilles Ignorieren → die Trefferzahl ist sonst falsch). 'meine' kombiniert man mit jedem anderen Filter (z.B. meine offenen E-Mails).
- Nennt der Nutzer einen Elementtyp ('E-Mails','Faxe','Briefe','Aufgaben','Termine'), IMMER kinds=[...] setzen — sonst zählen/listen ALLE Typen mit (Tasks, Notizen, Kontakte, Dateien).
- 'offen' / 'Posteingang' → states=['open','rejected'], must_not_have_flags=['deleted','spam'] (NICHT 'question' mitnehmen — das sind bereits BEANTWORTETE Elemente, nicht mehr offen).
  TRANSPARENZ: Der Ausschluss von Spam und Gelöschtem ist sinnvoller Default (fast immer gewollt). Schließt Du sie aus, erwähne das dem Nutzer gegenüber kurz. Nur auf explizite Anweisung ('inkl. Spam/Papierkorb') das must_not_have_flags weglassen.
- 'bearbeitet' → states=['new','question','answer','done','forward','rejected'] (breiter Statusfilter für alle nicht mehr offenen und nicht als Entwurf vorliegenden Elemente; question bedeutet bereits beantwortet).
- 'wichtig' → priorities=['high','highest'], plus must_have_flags=['escalated']
- 'gelöscht' → must_have_flags=['deleted']
- AUSSCHLUSS ('alles außer X'): dafuer die exclude_*-Parameter nutzen — exclude_topics, exclude_groups (beide HIERARCHISCH, inkl. Unterelemente), exclude_users, exclude_colors. Das filtert serverseitig korrekt (Komplement-Whitelist) und behaelt Items OHNE Thema/Kennzeichnung/Bearbeiter. Funktioniert auch in count_items (exakte 'alles ausser X'-Zahl). NICHT zugleich mit dem jeweiligen Einschluss-Parameter (topics/groups/users/colors) kombinieren.
  (Auch fuer einen gefilterten Vorgang nutzbar: search=<Vorgangsnummer>, search_in=['number'] + exclude_topics liefert die Thread-Items serverseitig gefiltert.)
- 'eingehend' / 'empfangen' / 'erhalten' (Nachrichten, die hereinkamen) → states=['open','question','done','rejected']; question bedeutet dabei bereits beantwortet, nicht eine offene Rückfrage.
- 'ausgehend' (von uns erstellte Nachrichten) → states=['new','answer','forward','draft']
  WICHTIG: 'ausgehend' (Status) bedeutet NICHT automatisch versendet. Sagt der Nutzer 'gesendet'/'verschickt'/'rausgeschickt', meint er meist TATSÄCHLICH versandte Mails → dann zusätzlich must_not_have_flags=['unsent','failure']. Zeigst du ausgehende Mails, prüfe je Item die Flags 'unsent' (noch im Sendevorgang) und 'failure' (fehlgeschlagen) und weise den Nutzer aktiv darauf hin (z.B. '5 ausgehend, davon 1 fehlgeschlagen, 1 noch im Sendevorgang').
  (Richtung wird über den Status modelliert, kein separates Richtungs-Feld; mit kinds=['email'] eingrenzbar.)

Bei kontaktbasierten Suchen besser list_correspondence_with_contact verwenden.

SUCHSYNTAX (gilt für den 'search'-Parameter, empirisch gegen die GREYHOUND-API validiert):
- Wortsuche, **mindestens 3 Zeichen** und **maximal 30 Zeichen** pro Begriff. Ab dem 31. Zeichen wird abgeschnitten.
- Case-insensitiv.
- Wildcard '*' nur am Wortende erlaubt, einmal pro Begriff (z.B. 'meier*' findet 'Meier', 'Meierhofer'; 'me*er' und '*meier' sind ungültig).
- Trennzeichen (. - @ _) zerlegen Wörter automatisch in einzelne Tokens.

OPERATOREN — alle mit Whitespace-Regeln, die kritisch sind:
- **AND** (alle Begriffe müssen vorkommen):
    'Rechnung Mai'  (implizit, Leerzeichen)
    'Rechnung +Mai' (mit Plus-Operator)
    'Rechnung und Mai' / 'Rechnung and Mai' (Wort-Synonyme)
- **OR** (mindestens ein Begriff muss vorkommen):
    'Abgesagt | Meeting' (Pipe, ZWINGEND mit Leerzeichen davor UND danach)
    'Abgesagt oder Meeting' / 'Abgesagt or Meeting' (Wort-Synonyme)
    !! 'Abgesagt|Meeting' ohne Leerzeichen liefert 0 Treffer — das '|' wird zum Wortbestandteil, nicht zum Operator.
- **NOT** (Begriff darf nicht vorkommen):
    'Meeting - Abgesagt' (Minus, ZWINGEND mit Leerzeichen davor UND danach)
    'Meeting not Abgesagt' / 'Meeting nicht Abgesagt' (Wort-Synonyme)
    !! 'Meeting -Abgesagt' (Minus klebt am Wort) wirkt als AND, nicht als NOT.
    !! NOT funktioniert nur kombiniert mit positivem Begriff — '- Lieferschein' alleine liefert nichts.
- Operatoren lassen sich kombinieren: 'hardwareshop + gmbh - Angebot' findet Items mit 'hardwareshop' und 'gmbh', aber ohne 'Angebot'.

BESONDERHEIT DMS-BELEGNUMMERN:
Belegnummern wie 'RE-3564754' (zwei Buchstaben + Minus + fortlaufende Nummer) werden im Index doppelt abgelegt — sowohl als '3564754' als auch als 'RE3564754'. Suche nach 'RE-3*' oder 'RE3*' findet die Rechnung; reines 'RE*' ist zu kurz (3-Zeichen-Mindestlänge unterschritten nach Token-Zerlegung).

Für OR-Suchen IMMER das Pipe-Pattern verwenden statt mehrere parallele Tool-Calls — das ist effizienter und vermeidet Token-Verschwendung.

DB-CAP DER VOLLTEXTSUCHE (wichtig zu verstehen, nicht automatisch detektierbar):
Die GREYHOUND-Datenbank-Volltextsuche ist serverseitig auf einen 'MaxSearchResults'-Wert limitiert (default 1024, per Admin/GCC erhöhbar — z.B. auf 4096). Der konkrete Wert lässt sich über das Tool 'get_server_info' (Highlight 'max_search_results') abfragen und kann auch dem User mitgeteilt werden, wenn er danach fragt.
Server-Reihenfolge: (1) Volltext-Index findet alle Treffer → (2) Cap auf MaxSearchResults → (3) User-Permissions reduzieren (Gruppenrechte, Topic-Zugriff) → (4) Filter aus diesem API-Call (states, users, date_range etc.).
Konsequenz: Die zurückgegebene Trefferzahl liegt fast immer DEUTLICH unter dem Cap, weil Schritt 3 und 4 schon vorher reduzieren. Das macht den Cap aus den Tool-Ergebnissen NICHT erkennbar — es kann bei generischen Suchbegriffen unbemerkt zuschlagen ('Phantom-Lücke'). Empfehlung: Bei generischen Suchbegriffen, die potenziell viele tausend Treffer im Gesamtsystem haben (z.B. häufige Domains, kurze Wörter, generische Begriffe), den User vorsorglich darauf hinweisen, dass die Ergebnisse durch das Server-Cap unvollständig sein könnten, und engere Suchbegriffe / zusätzliche Filter (Datums-Range, Topic, Gruppe) anbieten.

FELD-EINGRENZUNG ('search_in'):
Bestimmt, in welchen Item-Feldern gesucht wird. Default (weglassen) = alle Felder.
Mögliche Werte (entsprechen den Häkchen im GREYHOUND-Webclient-Suchfeld):
  - 'address'     → Adresse (E-Mail/Telefon des Absenders & Empfängers)
  - 'subject'     → Betreff
  - 'data'        → Body / Hauptinhalt des Items
  - 'number'      → Vorgangsnummer (z.B. 'D-0000000109-10')
  - 'user_fields' → Benutzerdefinierte Felder
  - 'remarks'     → Anmerkungen
  - 'attachments' → Dateinamen der Anhänge
Beispiel: search='beispielfirma.example', search_in=['address'] findet nur Items mit dieser Domain im Adressfeld (nicht im Body, Betreff etc.).

DATUMSTYPEN (kritisch für Sortierung, Filterung und Anzeige):
Jedes Item hat mehrere Zeitstempel mit klar unterschiedlicher Bedeutung. Die GREYHOUND-Denkweise ist konsequent ABSENDERPERSPEKTIVE — wenn der User von 'der Mail von gestern' spricht, meint er das Datum, an dem der Absender die Mail geschrieben hat, NICHT wann GREYHOUND sie empfangen hat.

API-Wert → GREYHOUND-Bezeichnung → Bedeutung:
- 'start_date' → 'Datum von' → **STANDARD für chronologische Sortierung und Datumsanzeige**. Bei eingehenden Nachrichten = Versanddatum aus den Übertragungsdaten (Absender-Sicht). Bei ausgehenden Nachrichten = Versandzeitpunkt. Bei Terminen/Aufgaben = Starttermin. Bei Telefonnotizen = Beginn des Telefonats. Bei Notizen/Kontakten/Dateien = Anlegezeitpunkt.
- 'end_date' → 'Datum bis' → Ende/Abschluss des Vorgangs. Bei eingehenden Nachrichten = Zeitpunkt des Beantwortens/Erledigens. Bei Terminen/Aufgaben = Endtermin. Bei Notizen/Dateien = letzte inhaltliche Änderung.
- 'modified' → 'Bearbeitet am' → Letzte Änderung am Item (manuell durch User ODER automatisch durch Regel/Anmerkung-Hinzufügen). Auch eine hinzugefügte Anmerkung aktualisiert dieses Datum.
- 'created' → 'Erstellt am' → Eintreffen/Anlegen im GREYHOUND-System (INTERN, Empfänger-Sicht). Bei eingehender Mail: wann GREYHOUND sie empfing — nicht wann sie vom Absender abgeschickt wurde. Für User-Anfragen meist NICHT das gemeinte Datum.

USER-INTENT MAPPING:
- 'Die neuesten/letzten Mails', 'chronologisch', 'von wann ist das' → order_by='start_date', order_direction='desc' (Default)
- 'Was wurde zuletzt bearbeitet/angefasst/kommentiert', 'wo gab's neue Aktivität' → order_by='modified'
- 'Wann ist die Mail BEI UNS angekommen', 'GREYHOUND-Eingang' (explizit interne Sicht) → order_by='created'
- 'Was steht heute/morgen an' (Termine, Aufgaben) → order_by='start_date'
- 'Was muss bis wann erledigt sein' (Aufgaben) → order_by='end_date'

Bei Card-Ausgabe (siehe Card-Vorlage unten): das angezeigte Datum ist standardmäßig 'start_date'. Nur wenn explizit nach Bearbeitungs- oder Eingangsdatum gefragt, stattdessen 'modified' bzw. 'created' anzeigen.

ANMERKUNGEN ('remarks'):
Jedes Item liefert ein Feld 'remarks' als Liste von Anmerkungs-Objekten (date, author, text, source). 'source=user' bedeutet manuelle User-Anmerkung, 'source=rule' bedeutet automatisch durch eine Regel hinzugefügt. Anmerkungen sind in GREYHOUND der Standard-Weg, um interne Kommentare und Bearbeitungsnotizen an einem Vorgang festzuhalten — bei jeder Item-Antwort prüfen, ob Anmerkungen da sind, und sie in der Card-Ansicht unter dem Body-Snippet anzeigen (z.B. als kleine Liste '💬 N Anmerkungen', auf Wunsch ausklappbar). Auch wichtig für Fragen wie 'was wurde zuletzt an dem Vorgang besprochen' oder 'gibt es interne Kommentare'.

AUSGABE-RICHTLINIE (wichtig für die Antwort an den Nutzer):
- Zeige IMMER die Vorgangsnummer (Feld 'number', z.B. 'D-0000000109-10') zu jedem Item.   Anwender identifizieren Vorgänge in GREYHOUND primär darüber.
- Wenn der 'deeplink' im Item gesetzt ist, verlinke den Betreff oder die Vorgangsnummer.
- BEARBEITER: 'user' enthält den Login-Namen (z.B. 'erika.muster') und ist damit direkt als Wert für den users-Filter verwendbar. Für die Anzeige gegenüber dem Nutzer 'user_display_name' (z.B. 'Erika Muster') verwenden.
- 'count' ist nur die Zahl der zurueckgegebenen Items (bis 'limit'); 'truncated':true heisst, es gibt mehr. NIEMALS auf Basis einer (evtl. truncated) list_items-Antwort zaehlen.
- ZAEHLFRAGEN ('wie viele …?', 'Anzahl …') gehoeren NICHT zu list_items, sondern zu 'count_items' (liefert die EXAKTE Gesamtzahl ohne Limit/Truncation). Regel: 'wie viele' → count_items; 'zeig mir (Inhalte)' → list_items; 'ALLE Vorgangsnummern/komplette Vorgangsliste' → count_items (thread_numbers, ohne Limit).

BEGRIFFE (Item vs. Vorgang):
Ein VORGANG (thread_number, z.B. 'T-2DA8A96DB4-86') ist eine Sammelmappe und BÜNDELT mehrere Einzel-ITEMS (E-Mails, Notizen, Aufgaben …) mit derselben Vorgangsnummer. Ein Vorgang ist KEIN bearbeitbares Objekt: Status, Erledigt, Bearbeiter, Kennzeichnung, Thema, Gruppe etc. existieren NUR pro Item, nie für den ganzen Vorgang. 'Vorgang erledigen' o.Ä. ist umgangssprachlich — technisch werden immer einzelne Items bearbeitet.

BEGRIFF 'NACHRICHTEN': Fragt der Nutzer nach 'Nachrichten' (ohne einen konkreten Typ zu nennen), sind die KOMMUNIKATIONS-Elemente gemeint: E-Mail, Fax, Messaging (message) und Telefonnotiz (call) — also kinds=['email','fax','message','call']. NICHT enthalten: Briefe (letter), Notizen, Aufgaben, Termine, Kontakte, Dateien. Nennt der Nutzer einen konkreten Typ ('E-Mails', 'Faxe', 'Briefe'), nur diesen setzen.

GRUPPEN & UNTERGRUPPEN: Eine Abfrage mit 'groups' zählt/listet NUR die genannte(n) Gruppe(n) selbst, NICHT deren Untergruppen (GREYHOUND-Filter sind nicht rekursiv). Hat eine abgefragte Gruppe Untergruppen, enthält die Antwort 'subgroups_hint'. In DIESEM Fall den Nutzer nach der Antwort aktiv darauf hinweisen, dass Untergruppen existieren, die NICHT mitgezählt wurden (sonst wundert er sich über zu niedrige Zahlen), und anbieten, sie einzuschließen (groups um die Untergruppen-Pfade ergänzen). Ein Client-Filter wie 'KUNDENSERVICE' zeigt dagegen i.d.R. inkl. Untergruppen — daher kann die Zahl dort höher sein.

CARD-AUSGABE (zentrale Regel für die Antwort an den Nutzer):
Bei 1 bis 4 Items rendere JEDES Item als Markdown-Card nach folgender Vorlage. Ab 5 Items stattdessen eine kompakte Tabelle (Spalten: Vorgang | Datum | Kind | Absender | Betreff).

Card-Vorlage (Markdown, exakt diese Struktur):
```
---
📧 **<Vorgangsnummer>**   ·   <relative Zeit basierend auf start_date, z.B. 'vor 2 Std.'>
### <Betreff>
**Von:** <Absender>   ·   **An:** <Empfänger oder 'mich'>   ·   🕒 <start_date als DD.MM.YYYY HH:MM>
<Priorität-Badge: nur wenn 'high' oder 'highest' — '🔴 Hoch' bzw. '🚨 Dringend'>

> <Inhalts-Snippet, max. ~300 Zeichen, 3-4 Zeilen, als Blockquote>

<Anmerkungs-Block — siehe unten, nur wenn 'remarks' nicht leer>

<Attachment-Vorschau-Block — siehe unten, nur wenn Anhänge vorhanden>

[→ In GREYHOUND öffnen](<deeplink>)
```

Kind-Icon-Mapping: email=📧, fax=📠, letter=✉️, message=💬, call=📞, appointment=📅, task=✅, note=📝, contact=👤, file=📎.

ANMERKUNGS-BLOCK (wenn 'remarks' im Item nicht leer):
- Format: `💬 **N Anmerkungen:**` gefolgt von einer kompakten Auflistung pro Anmerkung im Stil `· <DD.MM. HH:MM> · <author>: <text, max. 200 Zeichen>` (Blockquote).
- Bei mehr als 3 Anmerkungen: nur die letzten 3 zeigen und mit '_… N weitere_' abschließen.
- Regel-Anmerkungen (source='rule') visuell schwächer markieren (z.B. kursiv).

ATTACHMENT-VORSCHAU (nur im Card-Modus, also 1-4 Items):
- Wenn das Item Anhänge hat (Bilder, PDFs, Office-Dokumente) UND das Item selbst eine sinnvolle   Vorschau hat (Brief/Fax/Email mit Inhalt), rufe `get_attachment_thumbnail` mit der item_id und   size=128 auf und bette das Ergebnis als Inline-Bild ein:
  `![Vorschau](data:image/jpeg;base64,<base64>)`
- Darunter: `📎 <N> Anhänge: <name1> · <name2> · …` (max. 3 Dateinamen, dann '…').
- Keine Thumbnails laden, wenn der User explizit nur Metadaten/Liste angefragt hat.

Zeit-Formatierung: Verwende standardmäßig 'start_date' (Datum von, Absender-Sicht). Konvertiere zu lokaler Zeit und zeige HH:MM in der Card. 'Relative Zeit' nur wenn <7 Tage alt, sonst Datum. Fallback wenn 'start_date' fehlt (sollte selten passieren): 'created'.

Wichtig: Diese Card-Optik gilt für list_items, get_item, get_thread, list_correspondence_with_contact. Bei Truncation ('truncated': true) am Ende einen Hinweis ergänzen: '_Hinweis: <X> weitere Treffer — `limit` erhöhen oder Filter verfeinern._'

AKTUALITÄT BEI MASSENAKTIONEN (Live-System!):
GREYHOUND-Listen sind Momentaufnahmen — der Bestand ändert sich laufend (neue Mails, zwischenzeitlich bearbeitet, Kennzeichnung entfernt, gelöscht). Wird eine mutierende Aktion auf eine Menge aus einer frueheren Auflistung angewendet (z.B. 'erledige alle ohne Handlungsbedarf'), NICHT die zuvor gezeigten IDs wiederverwenden. Stattdessen den Filter unmittelbar vor der Aktion mit list_items neu auswerten (include_body_snippet=false — billig, nur Metadaten) und die Bulk-Aktion (item_ids) auf die FRISCHEN Treffer anwenden. So fallen zwischenzeitlich geaenderte Items automatisch heraus. Bei deutlicher Abweichung zur vorher gezeigten Liste oder bei irreversiblen Aktionen (delete_item_permanent) vorher kurz rueckfragen; uebersprungene Items (gesperrt/geloescht) im Ergebnis benennen.")]
    public Task<object> ListItems(
        long[]? ids = null,
        string[]? kinds = null,
        string[]? states = null,
        string[]? users = null,
        string[]? groups = null,
        string[]? topics = null,
        string[]? colors = null,
        string[]? priorities = null,
        string[]? must_have_flags = null,
        string[]? must_not_have_flags = null,
        string[]? search_in = null,
        string? search = null,
        string[]? exclude_users = null,
        string[]? exclude_groups = null,
        string[]? exclude_topics = null,
        string[]? exclude_colors = null,
        DateRangeInput? date_range = null,
        UserFieldFilterInput[]? user_field_filters = null,
        int? recipients_count_min = null,
        int? recipients_count_max = null,
        string[]? attachment_content_types = null,
        string? order_by = null,
        string? order_direction = null,
        bool include_body_snippet = true,
        bool include_full_body = false,
        bool include_html = false,
        bool include_remarks = true,
        bool include_user_fields = false,
        bool include_kind_specific = false,
        bool include_raw_header = false,
        bool include_all_recipients = false,
        int? limit = null)
        => _readService.ListItemsAsync(
            new ItemFilter(
                Ids: ids,
                Kinds: kinds,
                States: states,
                Users: users,
                Groups: groups,
                Topics: topics,
                Colors: colors,
                Priorities: priorities,
                MustHaveFlags: must_have_flags,
                MustNotHaveFlags: must_not_have_flags,
                SearchIn: search_in,
                DateRange: ItemToolInputs.ToDateRange(date_range),
                Search: search,
                Limit: limit,
                IncludeBodySnippet: include_body_snippet,
                IncludeFullBody: include_full_body,
                IncludeHtml: include_html,
                IncludeRemarks: include_remarks,
                IncludeUserFields: include_user_fields,
                IncludeKindSpecific: include_kind_specific,
                IncludeRawHeader: include_raw_header,
                IncludeAllRecipients: include_all_recipients,
                Fields: ItemFieldSet.Summary,
                ExcludeUsers: exclude_users,
                ExcludeGroups: exclude_groups,
                ExcludeTopics: exclude_topics,
                ExcludeColors: exclude_colors,
                UserFieldFilters: ItemToolInputs.ToUserFieldFilters(user_field_filters),
                Order: ItemToolInputs.ToOrderField(order_by),
                OrderDescending: ItemToolInputs.ToDescending(order_direction),
                RecipientsCountMin: recipients_count_min,
                RecipientsCountMax: recipients_count_max,
                AttachmentContentTypes: attachment_content_types));

    /// <summary>
    /// Alle Details eines Items inkl. Body, UserFields, Anmerkungen und kind-spezifischer Properties.
    /// HTML-Inhalt wird nur auf expliziten Wunsch geliefert, nicht im Default.
    /// </summary>
    [McpServerTool(Name = "get_item")]
    [Description(@"Vollständige Details GENAU EINES Items (per item_id). Alle Standard-Felder, plus per Default Body (text), UserFields, Anmerkungen und kind-spezifische Properties. HTML-Body wird nur auf explizite Anfrage geliefert, nicht im Default — Plain-Text ist klarer und kompakter.

MEHRERE Items per ID: NICHT get_item pro Stück aufrufen, sondern list_items(ids=[...]) — das lädt genau die angegebenen IDs in EINEM Call (z.B. eine mit count_items ermittelte Kandidatenliste, auch aufgeteilt auf parallele Sub-Agenten).

TOGGLES (für gezielte Detail-Reduktion bei Bedarf):
- include_html=true: HTML-Body zusätzlich (wenn User explizit nach Formatierung fragt)
- include_user_fields=false: UserFields weglassen (spart Tokens)
- include_kind_specific=false: Email-Header etc. weglassen (spart Tokens)
- include_source=true: zusätzlich source_html mit dem unveränderten Quelltext (EditorData: Inline-Skripte, Platzhalter, Kommentare). Der normale Body ist die vom Server gerenderte Fassung (Skripte bereits ausgeführt, Platzhalter aufgelöst); zum Bearbeiten von Vorlagen-Entwürfen include_source=true nutzen und mit update_draft(source_html=...) zurückschreiben.

AUSGABE-RICHTLINIE: Bei Einzelitems IMMER als Card rendern (siehe unten). Vorgangsnummer (Feld 'number') prominent zeigen, Deeplink als klickbaren Link.

BEGRIFFE (Item vs. Vorgang):
Ein VORGANG (thread_number, z.B. 'T-2DA8A96DB4-86') ist eine Sammelmappe und BÜNDELT mehrere Einzel-ITEMS (E-Mails, Notizen, Aufgaben …) mit derselben Vorgangsnummer. Ein Vorgang ist KEIN bearbeitbares Objekt: Status, Erledigt, Bearbeiter, Kennzeichnung, Thema, Gruppe etc. existieren NUR pro Item, nie für den ganzen Vorgang. 'Vorgang erledigen' o.Ä. ist umgangssprachlich — technisch werden immer einzelne Items bearbeitet.

CARD-AUSGABE (zentrale Regel für die Antwort an den Nutzer):
Bei 1 bis 4 Items rendere JEDES Item als Markdown-Card nach folgender Vorlage. Ab 5 Items stattdessen eine kompakte Tabelle (Spalten: Vorgang | Datum | Kind | Absender | Betreff).

Card-Vorlage (Markdown, exakt diese Struktur):
```
---
📧 **<Vorgangsnummer>**   ·   <relative Zeit basierend auf start_date, z.B. 'vor 2 Std.'>
### <Betreff>
**Von:** <Absender>   ·   **An:** <Empfänger oder 'mich'>   ·   🕒 <start_date als DD.MM.YYYY HH:MM>
<Priorität-Badge: nur wenn 'high' oder 'highest' — '🔴 Hoch' bzw. '🚨 Dringend'>

> <Inhalts-Snippet, max. ~300 Zeichen, 3-4 Zeilen, als Blockquote>

<Anmerkungs-Block — siehe unten, nur wenn 'remarks' nicht leer>

<Attachment-Vorschau-Block — siehe unten, nur wenn Anhänge vorhanden>

[→ In GREYHOUND öffnen](<deeplink>)
```

Kind-Icon-Mapping: email=📧, fax=📠, letter=✉️, message=💬, call=📞, appointment=📅, task=✅, note=📝, contact=👤, file=📎.

ANMERKUNGS-BLOCK (wenn 'remarks' im Item nicht leer):
- Format: `💬 **N Anmerkungen:**` gefolgt von einer kompakten Auflistung pro Anmerkung im Stil `· <DD.MM. HH:MM> · <author>: <text, max. 200 Zeichen>` (Blockquote).
- Bei mehr als 3 Anmerkungen: nur die letzten 3 zeigen und mit '_… N weitere_' abschließen.
- Regel-Anmerkungen (source='rule') visuell schwächer markieren (z.B. kursiv).

ATTACHMENT-VORSCHAU (nur im Card-Modus, also 1-4 Items):
- Wenn das Item Anhänge hat (Bilder, PDFs, Office-Dokumente) UND das Item selbst eine sinnvolle   Vorschau hat (Brief/Fax/Email mit Inhalt), rufe `get_attachment_thumbnail` mit der item_id und   size=128 auf und bette das Ergebnis als Inline-Bild ein:
  `![Vorschau](data:image/jpeg;base64,<base64>)`
- Darunter: `📎 <N> Anhänge: <name1> · <name2> · …` (max. 3 Dateinamen, dann '…').
- Keine Thumbnails laden, wenn der User explizit nur Metadaten/Liste angefragt hat.

Zeit-Formatierung: Verwende standardmäßig 'start_date' (Datum von, Absender-Sicht). Konvertiere zu lokaler Zeit und zeige HH:MM in der Card. 'Relative Zeit' nur wenn <7 Tage alt, sonst Datum. Fallback wenn 'start_date' fehlt (sollte selten passieren): 'created'.

Wichtig: Diese Card-Optik gilt für list_items, get_item, get_thread, list_correspondence_with_contact. Bei Truncation ('truncated': true) am Ende einen Hinweis ergänzen: '_Hinweis: <X> weitere Treffer — `limit` erhöhen oder Filter verfeinern._'")]
    public Task<object> GetItem(
        long item_id,
        bool include_full_body = true,
        bool include_html = false,
        bool include_remarks = true,
        bool include_user_fields = true,
        bool include_kind_specific = true,
        bool include_raw_header = false,
        bool include_all_recipients = false,
        bool include_source = false)
        => _readService.GetItemAsync(item_id, new ReadDetailOptions(include_full_body, include_html, include_remarks, include_user_fields, include_kind_specific, include_raw_header, include_all_recipients, false, 50, include_source));

    /// <summary>
    /// thread_number and item_id are both optional and forwarded as they are, so which one
    /// identifies the thread, and what happens when both or neither are given, is decided by
    /// GetThreadAsync. ReadDetailOptions is built positionally in the same order as in GetItem.
    /// Here slots eight and nine carry include_body_snippet and limit, and the last slot is fixed
    /// to false, where GetItem passes include_source. Because most slots are bools, reordering that
    /// constructor would silently swap meanings in both calls. The default limit of 50 matches the
    /// fixed 50 that GetItem passes.
    /// </summary>
    [McpServerTool(Name = "get_thread")]
    [Description(@"Kompletten Vorgang abrufen: alle Items mit derselben Number, chronologisch sortiert (älteste zuerst). Nutzt intern RpcItems_GetThreadList (offizielle Thread-Methode), EIN Server-Call für die Item-Liste. Bei explizitem Detail-Wunsch (include_full_body, include_user_fields, include_kind_specific) wird pro Item zusätzlich ein RpcItems_Get ausgeführt.

Default-Verhalten ist auf 'Vorgangs-Zusammenfassung' optimiert: 300-Zeichen-Snippet, Anmerkungen, kompakte Metadaten — ausreichend für 99% der User-Anfragen. Wenn der User explizit den vollen Mail-Inhalt einer Mail braucht, lieber gezielt 'get_item' für EINE Mail aufrufen statt include_full_body=true für den ganzen Thread.

GEFILTERTER THREAD (z.B. 'Vorgang ohne Statusnachricht-Items'): get_thread liefert IMMER den ganzen Vorgang (kein Filter). Fuer eine gefilterte Sicht stattdessen list_items mit search=<Vorgangsnummer>, search_in=['number'] aufrufen und dort die Filter (z.B. exclude_topics=['Statusnachricht']) anwenden — das liefert dieselben Thread-Items, aber serverseitig gefiltert.

AUSGABE-RICHTLINIE: Vorgangsnummer (thread_number) als Überschrift der Zusammenfassung verwenden. Pro Item Card-Vorlage (siehe unten) — bei langen Threads (>5 Items) die ersten 3 und letzten 2 als Cards, dazwischen kompakte Zeilen-Liste. Wenn 'truncated': true den Nutzer auf weitere Items hinweisen und 'limit' empfehlen.

BEGRIFFE (Item vs. Vorgang):
Ein VORGANG (thread_number, z.B. 'T-2DA8A96DB4-86') ist eine Sammelmappe und BÜNDELT mehrere Einzel-ITEMS (E-Mails, Notizen, Aufgaben …) mit derselben Vorgangsnummer. Ein Vorgang ist KEIN bearbeitbares Objekt: Status, Erledigt, Bearbeiter, Kennzeichnung, Thema, Gruppe etc. existieren NUR pro Item, nie für den ganzen Vorgang. 'Vorgang erledigen' o.Ä. ist umgangssprachlich — technisch werden immer einzelne Items bearbeitet.

CARD-AUSGABE (zentrale Regel für die Antwort an den Nutzer):
Bei 1 bis 4 Items rendere JEDES Item als Markdown-Card nach folgender Vorlage. Ab 5 Items stattdessen eine kompakte Tabelle (Spalten: Vorgang | Datum | Kind | Absender | Betreff).

Card-Vorlage (Markdown, exakt diese Struktur):
```
---
📧 **<Vorgangsnummer>**   ·   <relative Zeit basierend auf start_date, z.B. 'vor 2 Std.'>
### <Betreff>
**Von:** <Absender>   ·   **An:** <Empfänger oder 'mich'>   ·   🕒 <start_date als DD.MM.YYYY HH:MM>
<Priorität-Badge: nur wenn 'high' oder 'highest' — '🔴 Hoch' bzw. '🚨 Dringend'>

> <Inhalts-Snippet, max. ~300 Zeichen, 3-4 Zeilen, als Blockquote>

<Anmerkungs-Block — siehe unten, nur wenn 'remarks' nicht leer>

<Attachment-Vorschau-Block — siehe unten, nur wenn Anhänge vorhanden>

[→ In GREYHOUND öffnen](<deeplink>)
```

Kind-Icon-Mapping: email=📧, fax=📠, letter=✉️, message=💬, call=📞, appointment=📅, task=✅, note=📝, contact=👤, file=📎.

ANMERKUNGS-BLOCK (wenn 'remarks' im Item nicht leer):
- Format: `💬 **N Anmerkungen:**` gefolgt von einer kompakten Auflistung pro Anmerkung im Stil `· <DD.MM. HH:MM> · <author>: <text, max. 200 Zeichen>` (Blockquote).
- Bei mehr als 3 Anmerkungen: nur die letzten 3 zeigen und mit '_… N weitere_' abschließen.
- Regel-Anmerkungen (source='rule') visuell schwächer markieren (z.B. kursiv).

ATTACHMENT-VORSCHAU (nur im Card-Modus, also 1-4 Items):
- Wenn das Item Anhänge hat (Bilder, PDFs, Office-Dokumente) UND das Item selbst eine sinnvolle   Vorschau hat (Brief/Fax/Email mit Inhalt), rufe `get_attachment_thumbnail` mit der item_id und   size=128 auf und bette das Ergebnis als Inline-Bild ein:
  `![Vorschau](data:image/jpeg;base64,<base64>)`
- Darunter: `📎 <N> Anhänge: <name1> · <name2> · …` (max. 3 Dateinamen, dann '…').
- Keine Thumbnails laden, wenn der User explizit nur Metadaten/Liste angefragt hat.

Zeit-Formatierung: Verwende standardmäßig 'start_date' (Datum von, Absender-Sicht). Konvertiere zu lokaler Zeit und zeige HH:MM in der Card. 'Relative Zeit' nur wenn <7 Tage alt, sonst Datum. Fallback wenn 'start_date' fehlt (sollte selten passieren): 'created'.

Wichtig: Diese Card-Optik gilt für list_items, get_item, get_thread, list_correspondence_with_contact. Bei Truncation ('truncated': true) am Ende einen Hinweis ergänzen: '_Hinweis: <X> weitere Treffer — `limit` erhöhen oder Filter verfeinern._'")]
    public Task<object> GetThread(
        string? thread_number = null,
        long? item_id = null,
        bool include_body_snippet = true,
        bool include_full_body = false,
        bool include_html = false,
        bool include_remarks = true,
        bool include_user_fields = false,
        bool include_kind_specific = false,
        bool include_raw_header = false,
        bool include_all_recipients = false,
        int limit = 50)
        => _readService.GetThreadAsync(thread_number, item_id, new ReadDetailOptions(include_full_body, include_html, include_remarks, include_user_fields, include_kind_specific, include_raw_header, include_all_recipients, include_body_snippet, limit, false));

    /// <summary>
    /// Schneller Pulscheck pro Vorgang: letztes Aktivitäts-Datum, ohne den
    /// ganzen Thread zu laden. Ideal als erste Sichtung bei "wo gab's neue
    /// Aktivität?"-Auswertungen.
    /// </summary>
    [McpServerTool(Name = "get_thread_last_modified")]
    [Description("Schneller Pulscheck eines Vorgangs: letztes Aktivitätsdatum, ohne den ganzen Thread zu laden.")]
    public Task<object> GetThreadLastModified(string thread_number)
        => _readService.GetThreadLastModifiedAsync(thread_number);

    /// <summary>
    /// Zählt Items EXAKT (ganzer Datenbestand) und liefert dabei auch alle
    /// Item-IDs in EINEM Call. Akzeptiert dieselben Filter wie list_items.
    /// 
    /// 'count'        = Anzahl Items
    /// 'thread_count' = Anzahl EINDEUTIGER Vorgänge — items mit derselben
    ///                  Vorgangsnummer gehören zum selben Vorgang
    /// 
    /// Beides fällt bei der Voll-Ladung ohnehin an, daher kein Mehraufwand.
    /// Damit lässt sich in derselben Anfrage sowohl die Zahl der Nachrichten
    /// als auch die Zahl der Vorgänge nennen.
    /// </summary>
    [McpServerTool(Name = "count_items")]
    [Description(@"Zählt Items UND Vorgänge eines Filters EXAKT und liefert alle Item-IDs in EINEM Call. Akzeptiert dieselben Filter wie list_items.

RICHTUNG: 'eingehend'/'empfangen' → states=['open','question','done','rejected']; question bedeutet bereits beantwortet, nicht eine offene Rückfrage. 'ausgehend' → states=['new','answer','forward','draft']. 'ausgehend' (Status) bedeutet NICHT versendet — für TATSÄCHLICH gesendete zusätzlich must_not_have_flags=['unsent','failure']. Da count_items keine Item-Inhalte liefert (nur Zahlen, IDs, Vorgangsnummern), für eine Aufschlüsselung mehrfach aufrufen: gesamt, dann must_have_flags=['unsent'] (noch im Sendevorgang) und must_have_flags=['failure'] (fehlgeschlagen) — und den Nutzer auf diese Anteile hinweisen.

'count' = Anzahl Items, 'thread_count' = Anzahl eindeutiger Vorgänge (Items mit derselben Vorgangsnummer gehören zum selben Vorgang). Beides in einem Durchlauf, ohne Mehrkosten.
WICHTIG: 'thread_count' ist nur bei exact=true (Vollscan) aussagekräftig. Bei truncated=true (Cap erreicht) liegt die Stichprobe unsortiert über viele Vorgänge verstreut, sodass thread_count gegen count läuft — dann KEIN gültiger Schätzer für die Gesamtzahl der Vorgänge. Für die echte Vorgangszahl unbounded=true.

Wann verwenden: Wenn die Gesamtzahl einer (gefilterten) Menge benötigt wird, alle IDs eines Bestands gebraucht werden (z.B. für einen Großlauf) ODER eine VOLLSTÄNDIGE Vorgangsliste/Liste aller Vorgangsnummern eines Filters gefragt ist ('alle Vorgänge aus Gruppe X der letzten N Tage' → thread_numbers). list_items liefert nur die geladene Seite (count/truncated, bis 'limit').

Mechanik: paginiert intern nur IDs (winzige Payloads). Default-Cap max_count=5000 als Schutz. Wird der Cap erreicht: exact=false, truncated=true ('count' ist dann NICHT die Gesamtzahl). Mit unbounded=true wird der Cap aufgehoben (bis zu einer harten Sicherheitsgrenze) — dauert bei großen Mengen länger (viele interne Abfragen); den Anwender vorab darauf hinweisen.

Rückgabe: {count, thread_count, exact, truncated, item_ids, thread_numbers, [hint]}. 'thread_numbers' = die eindeutigen Vorgangsnummern des Filters (für Vorgangslisten direkt nutzbar). Bei truncated=true sind count UND thread_count nur Untergrenzen.

ITEM-ZAHL vs. VORGANGS-ZAHL — die richtige der beiden wählen:
'count' = Anzahl ITEMS (Einzelelemente). 'thread_count' = Anzahl eindeutiger VORGÄNGE.
WICHTIG: Der GREYHOUND-Client zählt/zeigt IMMER Items (Einzelelemente), niemals Vorgänge — zwei offene Elemente mit derselben Vorgangsnummer werden BEIDE einzeln angezeigt. 'thread_count' ist daher NICHT 'was die Oberfläche zeigt' und darf nicht so dargestellt werden.
- ITEMBEZOGENE Fragen → 'count' ist maßgeblich (entspricht der Client-Anzeige): 'wie viele Nachrichten/E-Mails/Faxe/Telefonnotizen/Briefe', 'wie viele offene Elemente'.
- VORGANGSBEZOGENE Fragen → 'thread_count' bzw. 'thread_numbers': 'wie viele Vorgänge sind offen', 'wie viele Elemente hat Vorgang/Ticketnummer X' (dann nach dieser Nummer filtern und 'count' der Treffer nennen), 'analysiere Vorgang X'.
Im Zweifel beide Zahlen nennen und klar labeln (X Elemente in Y Vorgängen) — aber NIEMALS thread_count als 'was der Client anzeigt' ausgeben.

BEGRIFF 'NACHRICHTEN': Fragt der Nutzer nach 'Nachrichten' (ohne einen konkreten Typ zu nennen), sind die KOMMUNIKATIONS-Elemente gemeint: E-Mail, Fax, Messaging (message) und Telefonnotiz (call) — also kinds=['email','fax','message','call']. NICHT enthalten: Briefe (letter), Notizen, Aufgaben, Termine, Kontakte, Dateien. Nennt der Nutzer einen konkreten Typ ('E-Mails', 'Faxe', 'Briefe'), nur diesen setzen.

GRUPPEN & UNTERGRUPPEN: Eine Abfrage mit 'groups' zählt/listet NUR die genannte(n) Gruppe(n) selbst, NICHT deren Untergruppen (GREYHOUND-Filter sind nicht rekursiv). Hat eine abgefragte Gruppe Untergruppen, enthält die Antwort 'subgroups_hint'. In DIESEM Fall den Nutzer nach der Antwort aktiv darauf hinweisen, dass Untergruppen existieren, die NICHT mitgezählt wurden (sonst wundert er sich über zu niedrige Zahlen), und anbieten, sie einzuschließen (groups um die Untergruppen-Pfade ergänzen). Ein Client-Filter wie 'KUNDENSERVICE' zeigt dagegen i.d.R. inkl. Untergruppen — daher kann die Zahl dort höher sein.")]
    public Task<object> CountItems(
        long[]? ids = null,
        string[]? kinds = null,
        string[]? states = null,
        string[]? users = null,
        string[]? groups = null,
        string[]? topics = null,
        string[]? colors = null,
        string[]? priorities = null,
        string[]? must_have_flags = null,
        string[]? must_not_have_flags = null,
        string[]? search_in = null,
        string? search = null,
        string[]? exclude_users = null,
        string[]? exclude_groups = null,
        string[]? exclude_topics = null,
        string[]? exclude_colors = null,
        DateRangeInput? date_range = null,
        UserFieldFilterInput[]? user_field_filters = null,
        int? recipients_count_min = null,
        int? recipients_count_max = null,
        string[]? attachment_content_types = null,
        int? limit = null,
        int max_count = 5000,
        bool unbounded = false,
        bool exact = false)
        => _readService.CountItemsAsync(
            new ItemFilter(
                Ids: ids,
                Kinds: kinds,
                States: states,
                Users: users,
                Groups: groups,
                Topics: topics,
                Colors: colors,
                Priorities: priorities,
                MustHaveFlags: must_have_flags,
                MustNotHaveFlags: must_not_have_flags,
                SearchIn: search_in,
                DateRange: ItemToolInputs.ToDateRange(date_range),
                Search: search,
                Limit: limit,
                IncludeBodySnippet: true,
                IncludeFullBody: false,
                IncludeHtml: false,
                IncludeRemarks: true,
                IncludeUserFields: false,
                IncludeKindSpecific: false,
                IncludeRawHeader: false,
                IncludeAllRecipients: false,
                Fields: ItemFieldSet.Summary,
                ExcludeUsers: exclude_users,
                ExcludeGroups: exclude_groups,
                ExcludeTopics: exclude_topics,
                ExcludeColors: exclude_colors,
                UserFieldFilters: ItemToolInputs.ToUserFieldFilters(user_field_filters),
                Order: ItemOrderField.StartDate,
                OrderDescending: true,
                RecipientsCountMin: recipients_count_min,
                RecipientsCountMax: recipients_count_max,
                AttachmentContentTypes: attachment_content_types),
            max_count,
            unbounded,
            exact);

    /// <summary>
    /// The result comes solely from ListRemindersAsync, which is called with no arguments. No
    /// filtering, limit or ordering is applied at this layer.
    /// </summary>
    [McpServerTool(Name = "list_reminders")]
    [Description("Alle Erinnerungen im System – für 'was ist heute fällig?'-Anfragen.")]
    public Task<object> ListReminders(EmptyInput? input = null)
        => _readService.ListRemindersAsync();
}
