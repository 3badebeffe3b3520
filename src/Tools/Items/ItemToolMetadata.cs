/*
 * Holds the static metadata for six item tools: German description texts written for a
 * language-model client, and one JSON Schema per tool name that describes the tool's input
 * arguments. The description constants and the schema dictionary are separate values, and nothing
 * in the class ties a description constant to a schema key, so a consumer pairs them by tool name.
 * The prose tells the client how to turn user phrases into the schema's filter arguments, so
 * changing an enum value, a default or a limit in a schema usually means changing the matching
 * description text as well.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Greyhound.Mcp.Tools.Items;

/// <summary>
/// A static class with no instance state. The description members are const, so their text is
/// compiled directly into any referencing assembly, and a changed text only reaches another
/// assembly once that assembly is recompiled. Schemas is a static property initialized once, when
/// the type is initialized; reading a const does not trigger that initialization. After
/// initialization nothing in the class modifies any member, so every caller sees the same texts and
/// the same schema elements.
/// </summary>
public static class ItemToolMetadata
{
    /// <summary>
    /// Raw string literal: the whitespace in front of the closing quotes is removed from every
    /// content line, and any content line indented less than the closing delimiter is a compile
    /// error. The text maps user phrases onto list_items arguments, for example 'offen' maps to
    /// states open and rejected plus must_not_have_flags deleted and spam. It also sets search
    /// rules: each term needs 3 to 30 characters, and OR and NOT operators need spaces on both
    /// sides. 'Abgesagt | Meeting' is an OR query, while 'Abgesagt|Meeting' is read as one word and
    /// returns 0 hits.
    /// </summary>
    public const string ListItemsDescription = """
        Universelles Listen-Tool für GREYHOUND-Items mit semantischen Filtern.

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
        - Wildcard '*' nur am Wortende erlaubt, einmal pro Begriff (z.B. 'muster*' findet 'Muster', 'Mustermann'; 'mu*er' und '*muster' sind ungültig).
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
        - BEARBEITER: 'user' enthält den Login-Namen (z.B. 'max.mustermann') und ist damit direkt als Wert für den users-Filter verwendbar. Für die Anzeige gegenüber dem Nutzer 'user_display_name' (z.B. 'Max Mustermann') verwenden.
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
        GREYHOUND-Listen sind Momentaufnahmen — der Bestand ändert sich laufend (neue Mails, zwischenzeitlich bearbeitet, Kennzeichnung entfernt, gelöscht). Wird eine mutierende Aktion auf eine Menge aus einer frueheren Auflistung angewendet (z.B. 'erledige alle ohne Handlungsbedarf'), NICHT die zuvor gezeigten IDs wiederverwenden. Stattdessen den Filter unmittelbar vor der Aktion mit list_items neu auswerten (include_body_snippet=false — billig, nur Metadaten) und die Bulk-Aktion (item_ids) auf die FRISCHEN Treffer anwenden. So fallen zwischenzeitlich geaenderte Items automatisch heraus. Bei deutlicher Abweichung zur vorher gezeigten Liste oder bei irreversiblen Aktionen (delete_item_permanent) vorher kurz rueckfragen; uebersprungene Items (gesperrt/geloescht) im Ergebnis benennen.
        """;

    /// <summary>
    /// The toggles named here match boolean properties in the get_item schema. That schema defaults
    /// include_full_body, include_user_fields and include_kind_specific to true, whereas list_items
    /// defaults them to false, so the text and both schemas must stay in step. The
    /// Item-versus-Vorgang, card, remarks, attachment and time-format blocks are verbatim copies of
    /// those in ListItemsDescription and GetThreadDescription. No constant is shared between them,
    /// so an edit to one block has to be repeated in all three texts. The text sends multi-ID loads
    /// to list_items with ids instead of one get_item call per ID.
    /// </summary>
    public const string GetItemDescription = """
        Vollständige Details GENAU EINES Items (per item_id). Alle Standard-Felder, plus per Default Body (text), UserFields, Anmerkungen und kind-spezifische Properties. HTML-Body wird nur auf explizite Anfrage geliefert, nicht im Default — Plain-Text ist klarer und kompakter.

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

        Wichtig: Diese Card-Optik gilt für list_items, get_item, get_thread, list_correspondence_with_contact. Bei Truncation ('truncated': true) am Ende einen Hinweis ergänzen: '_Hinweis: <X> weitere Treffer — `limit` erhöhen oder Filter verfeinern._'
        """;

    /// <summary>
    /// States that get_thread always returns the whole thread unfiltered. A filtered view goes
    /// through list_items with search set to the thread number, search_in set to ['number'] and an
    /// exclusion filter such as exclude_topics. For threads longer than five items, the first three
    /// and the last two become cards and the rest become compact lines. For example, with 8 items,
    /// items 1–3 and 7–8 are cards and items 4–6 are lines. The get_thread schema marks neither
    /// item_id nor thread_number as required. According to this text, supplying only thread_number
    /// costs one extra lookup call to find an anchor item.
    /// </summary>
    public const string GetThreadDescription = """
        Kompletten Vorgang abrufen: alle Items mit derselben Number, chronologisch sortiert (älteste zuerst). Nutzt intern RpcItems_GetThreadList (offizielle Thread-Methode), EIN Server-Call für die Item-Liste. Bei explizitem Detail-Wunsch (include_full_body, include_user_fields, include_kind_specific) wird pro Item zusätzlich ein RpcItems_Get ausgeführt.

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

        Wichtig: Diese Card-Optik gilt für list_items, get_item, get_thread, list_correspondence_with_contact. Bei Truncation ('truncated': true) am Ende einen Hinweis ergänzen: '_Hinweis: <X> weitere Treffer — `limit` erhöhen oder Filter verfeinern._'
        """;

    /// <summary>
    /// A single-line description. Its counterpart schema key get_thread_last_modified declares
    /// thread_number as its only property and marks it required.
    /// </summary>
    public const string GetThreadLastModifiedDescription = "Schneller Pulscheck eines Vorgangs: letztes Aktivitätsdatum, ohne den ganzen Thread zu laden.";

    /// <summary>
    /// Separates 'count' (items, which is what the client UI shows) from 'thread_count' (distinct
    /// thread numbers). For example, two open items sharing one thread number give count 2 and
    /// thread_count 1. The default cap of 5000 matches the max_count default in the count_items
    /// schema. Once the cap is reached, exact becomes false, truncated becomes true, and both
    /// numbers are only lower bounds. The text says unbounded=true lifts the cap. The count_items
    /// schema has no limit, order or include_* properties, which fits the statement that it returns
    /// counts, IDs and thread numbers but no item contents.
    /// </summary>
    public const string CountItemsDescription = """
        Zählt Items UND Vorgänge eines Filters EXAKT und liefert alle Item-IDs in EINEM Call. Akzeptiert dieselben Filter wie list_items.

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

        GRUPPEN & UNTERGRUPPEN: Eine Abfrage mit 'groups' zählt/listet NUR die genannte(n) Gruppe(n) selbst, NICHT deren Untergruppen (GREYHOUND-Filter sind nicht rekursiv). Hat eine abgefragte Gruppe Untergruppen, enthält die Antwort 'subgroups_hint'. In DIESEM Fall den Nutzer nach der Antwort aktiv darauf hinweisen, dass Untergruppen existieren, die NICHT mitgezählt wurden (sonst wundert er sich über zu niedrige Zahlen), und anbieten, sie einzuschließen (groups um die Untergruppen-Pfade ergänzen). Ein Client-Filter wie 'KUNDENSERVICE' zeigt dagegen i.d.R. inkl. Untergruppen — daher kann die Zahl dort höher sein.
        """;

    /// <summary>
    /// A single-line description. Its schema under list_reminders declares an empty properties
    /// object, so the tool documents no arguments at all.
    /// </summary>
    public const string ListRemindersDescription = "Alle Erinnerungen im System – für 'was ist heute fällig?'-Anfragen.";

    /// <summary>
    /// Keys use StringComparer.Ordinal, so a lookup must match the tool name exactly and
    /// case-sensitively; "List_Items" would not be found. Indexer-style initializers overwrite a
    /// repeated key instead of throwing. Each schema is parsed and then Clone() is called, which
    /// detaches the JsonElement from the undisposed JsonDocument so the element stays usable on its
    /// own. Malformed JSON in any literal throws during type initialization, on the first access of
    /// Schemas. Ranges set here: list_items limit 1–200 with default 25, get_thread limit 1–200
    /// with default 50, and count_items max_count at least 1 with default 5000. list_items
    /// enumerates 18 flag names, while count_items accepts any string as a flag.
    /// </summary>
    public static IReadOnlyDictionary<string, JsonElement> Schemas { get; } = new Dictionary<string, JsonElement>(StringComparer.Ordinal)
    {
        ["list_items"] = JsonDocument.Parse("""
        {
          "type": "object",
          "properties": {
            "ids": { "type": "array", "items": { "type": "integer" },
                     "description": "EXAKTE Item-Auswahl per Item-ID-Liste. Liefert GENAU diese Items (intern serverseitiges Filterfeld ItemRefs) — ideal, um eine zuvor mit count_items ermittelte Kandidatenliste zu laden (z.B. für Parallel-Verarbeitung: IDs in Scheiben teilen, je Sub-Agent eine Scheibe via ids). Kombinierbar mit weiteren Filtern (z.B. states) für einen Frische-Check. Hinweis: 'limit' gilt weiterhin — bei sehr vielen IDs 'limit' erhöhen oder in Scheiben aufteilen." },
            "search": { "type": "string", "description": "Volltext-Suchstring (Wortsuche)" },
            "search_in": { "type": "array",
                           "items": { "type": "string",
                                      "enum": ["address", "subject", "data", "number", "user_fields", "remarks", "attachments"] } },
            "groups": { "type": "array", "items": { "type": ["string","integer"] }, "description": "Gruppennamen oder -IDs" },
            "users":  { "type": "array", "items": { "type": ["string","integer"] }, "description": "Usernamen, IDs oder 'me' für eingeloggten User" },
            "topics": { "type": "array", "items": { "type": ["string","integer"] }, "description": "Topic-Namen, Pfade oder IDs" },
            "recipients_count_min": { "type": "integer", "minimum": 0,
              "description": "Nur Items mit mindestens so vielen Empfängern (entspricht recipients_count, z.B. Rundmails: recipients_count_min=20). Wertet der MCP selbst aus, siehe post_filter in der Antwort." },
            "recipients_count_max": { "type": "integer", "minimum": 0,
              "description": "Nur Items mit höchstens so vielen Empfängern (entspricht recipients_count). Wertet der MCP selbst aus." },
            "attachment_content_types": { "type": "array", "items": { "type": "string" },
              "description": "Nur Items mit mindestens einem Anhang dieses MIME-Typs. 'application/pdf' = exakt, 'image/*' = ganzer Haupttyp, 'pdf' = Subtyp oder Dateiendung. Setzt serverseitig must_have_flags=attachment vor; den MIME-Typ prüft der MCP selbst (ggf. mit Anhangsliste pro Item)." },
            "colors": { "type": "array", "items": { "type": ["string", "integer"] },
                        "description": "Nur Items MIT einer dieser Kennzeichnungen (Namen oder IDs, siehe list_colors). Nicht mit 'exclude_colors' kombinieren." },
            "kinds": { "type": "array",
                       "items": { "type": "string",
                                  "enum": ["email","fax","letter","message","call","appointment","task","note","contact","file"] } },
            "states": { "type": "array",
                        "items": { "type": "string",
                                   "enum": ["open","new","question","answer","done","forward","draft","rejected"] } },
            "priorities": { "type": "array",
                            "items": { "type": "string",
                                       "enum": ["lowest","low","normal","high","highest"] } },
            "must_have_flags": { "type": "array",
                                 "items": { "type": "string",
                                            "enum": ["read","deleted","escalated","spam","failure","waiting","unsent","attachment","wholeday","recurrence","unclassifiable","protocol","remarks","use_html","eml","delivery_notification","campaign","archive_failure"] } },
            "must_not_have_flags": { "type": "array",
                                     "items": { "type": "string",
                                                "enum": ["read","deleted","escalated","spam","failure","waiting","unsent","attachment","wholeday","recurrence","unclassifiable","protocol","remarks","use_html","eml","delivery_notification","campaign","archive_failure"] } },
            "exclude_topics": { "type": "array", "items": { "type": ["string","integer"] },
                                 "description": "Themen AUSSCHLIESSEN (inkl. Unterthemen) - 'alles ausser X'. Themenlose Items bleiben drin. Nicht mit 'topics' kombinieren." },
            "exclude_groups": { "type": "array", "items": { "type": ["string","integer"] },
                                 "description": "Gruppen AUSSCHLIESSEN (inkl. Untergruppen). Nicht mit 'groups' kombinieren." },
            "exclude_users": { "type": "array", "items": { "type": ["string","integer"] },
                                "description": "Bearbeiter AUSSCHLIESSEN ('me' erlaubt). Unzugewiesene Items bleiben drin. Nicht mit 'users' kombinieren." },
            "exclude_colors": { "type": "array", "items": { "type": ["string","integer"] },
                                 "description": "Kennzeichnungen AUSSCHLIESSEN. Items ohne Kennzeichnung bleiben drin. Nicht mit 'colors' kombinieren." },
            "date_range": {
              "type": "object",
              "description": "Filter auf einen Datums-Bereich. Siehe DATUMSTYPEN-Block in der Tool-Description für die Bedeutung der Felder.",
              "properties": {
                "field": { "type": "string",
                           "enum": ["start_date","end_date","created","modified"],
                           "description": "Welcher Zeitstempel des Items gefiltert wird. 'start_date' = 'Datum von' (Absender-Versanddatum bei Mails, Starttermin bei Aufgaben/Terminen) — STANDARD-Wahl. 'end_date' = 'Datum bis' (Beantworten/Erledigen bei Mails, Endtermin bei Aufgaben). 'modified' = 'Bearbeitet am' (letzte Änderung, inkl. Anmerkungen). 'created' = 'Erstellt am' (Eintreffen bei GREYHOUND, INTERN — selten gemeint)." },
                "from": { "description": "Unix-Timestamp oder ISO-Datum" },
                "to":   { "description": "Unix-Timestamp oder ISO-Datum" },
                "from_op": { "type": "string", "enum": ["lt","le","eq","gt","ge"] },
                "to_op":   { "type": "string", "enum": ["lt","le","eq","gt","ge"] }
              }
            },
            "user_field_filters": {
              "type": "array",
              "description": "Filter auf User-Field-Werte (z.B. Belegtyp=Rechnung).",
              "items": {
                "type": "object",
                "properties": {
                  "field_name": { "type": "string" },
                  "field_id":   { "type": "integer" },
                  "op": { "type": "string", "enum": ["eq","neq","starts","not_starts","ends","not_ends","contains","not_contains","gt","ge","lt","le"] },
                  "value": { "type": "string" },
                  "combine": { "type": "string", "enum": ["and","or"] }
                }
              }
            },
            "include_body_snippet": { "type": "boolean", "default": true,
                "description": "300-Zeichen Plain-Text-Snippet pro Item. Default true (Snippet ist günstig und macht Listen verständlich). Bei großen Listen mit über 10 Items für Token-Effizienz auf false setzen — dann liefert das Tool nur die Metadaten. Lokale Hard-Kürzung auf 300 Zeichen ist garantiert, egal wie groß der Server-Inhalt ist. Kosten: günstig." },
            "include_full_body":    { "type": "boolean", "default": false,
                "description": "Ungekürzter Plain-Text-Body statt Snippet. Nur bei expliziter User-Anfrage wie 'zeig mir den vollen Inhalt'. Triggert pro Item einen zusätzlichen RpcItems_Get. Kosten: mittel-hoch (besonders bei vielen Items)." },
            "include_html":         { "type": "boolean", "default": false,
                "description": "HTML-Variante zusätzlich zum Text. Nur sinnvoll mit include_full_body=true. Use Case: User will Tabellen, Bilder oder Formatierung sehen. Standard text-only ist sonst klarer und kompakter. Kosten: hoch (verdoppelt den Body-Output)." },
            "include_remarks":      { "type": "boolean", "default": true,
                "description": "Anmerkungen-Array ('remarks') pro Item. Default true, weil günstig und für Vorgangs-Verständnis wichtig (Bearbeitungsnotizen, Regel-Aktionen). Kosten: günstig (meist leer oder nur wenige Einträge)." },
            "include_user_fields":  { "type": "boolean", "default": false,
                "description": "Vollständige UserFields-Liste mit Status, Beschreibung, Notizen pro Item. Triggert pro Item einen zusätzlichen RpcItems_Get. Nur bei expliziter Anfrage nach Belegdaten, klassifizierten Feldern etc. Kosten: hoch (~50 Felder × ~150 Bytes)." },
            "include_kind_specific":{ "type": "boolean", "default": false,
                "description": "Kind-spezifische Properties: bei E-Mail CC/BCC, Message-ID, Reply-To, Envelope-To; bei Contact/Appointment/Task die jeweiligen Detailfelder. Der ROHE E-Mail-Header ist NICHT enthalten (separat via include_raw_header). Triggert pro Item RpcItems_Get. Nur bei explizitem Detail-Wunsch. Kosten: mittel-hoch." },
            "include_raw_header":   { "type": "boolean", "default": false,
                "description": "Rohen E-Mail-Header-Blob zusätzlich ausgeben (nur mit include_kind_specific wirksam). Default false — der Header ist groß (oft mehrere KB) und für die allermeisten Aktionen (Zählen, Suchen, Status/Thema setzen, Listen) NICHT nötig; From/To/CC/BCC/Message-ID/Reply-To/Date/Subject liegen bereits strukturiert vor. Nur true bei Zustellungs-/Spam-/Authentifizierungs-Analyse (Received-Kette, DKIM/ARC/SPF, X-Header)." },
            "include_all_recipients": { "type": "boolean", "default": false,
                "description": "Standard false: 'recipients_count' kommt IMMER mit; die Empfängerliste selbst wird bei >10 Empfängern (Rundmails) automatisch auf eine kurze Stichprobe gekürzt ('recipients_truncated':true), damit sehr große Verteiler das Kontextfenster nicht sprengen. Nur auf true setzen, wenn die VOLLSTÄNDIGE Empfängerliste wirklich gebraucht wird. Kosten: bei Rundmails hoch." },
            "limit": { "type": "integer", "default": 25, "minimum": 1, "maximum": 200,
                       "description": "Maximale Anzahl zurueckgegebener Items. Bei mehr Treffern wird truncated=true gesetzt." },
            "order_by": { "type": "string",
                          "enum": ["group","user","topic","color","priority","from","subject","number","size","start_date","end_date","created","modified","remind","recipient","id","none"],
                          "default": "start_date",
                          "description": "Sortierfeld (vollständige Liste gemäß GREYHOUND-RPC-Enum RpcItemOrderBy). 'start_date' (Datum von, Absender-Sicht) ist der Default und für die meisten User-Anfragen die richtige Wahl. 'modified' nur, wenn der User explizit nach Bearbeitungsdatum fragt. Siehe DATUMSTYPEN-Block." },
            "order_direction": { "type": "string", "enum": ["asc","desc"], "default": "desc" }
          }
        }
        """).RootElement.Clone(),

        ["get_item"] = JsonDocument.Parse("""
        {
          "type": "object",
          "required": ["item_id"],
          "properties": {
            "item_id": { "type": "integer" },
            "include_full_body":     { "type": "boolean", "default": true,
                "description": "Plain-Text-Body. Default true für Einzelansicht." },
            "include_html":          { "type": "boolean", "default": false,
                "description": "HTML-Body zusätzlich. Default false — nur auf explizite User-Anfrage." },
            "include_remarks":       { "type": "boolean", "default": true },
            "include_user_fields":   { "type": "boolean", "default": true,
                "description": "UserFields-Liste. Default true für Einzelansicht." },
            "include_kind_specific": { "type": "boolean", "default": true,
                "description": "CC/BCC, Message-ID, Contact-/Appointment-Details etc. Default true für Einzelansicht. Roh-Header NICHT (siehe include_raw_header)." },
            "include_raw_header":    { "type": "boolean", "default": false,
                "description": "Roher E-Mail-Header zusätzlich. Default false — groß, selten nötig; übliche Infos liegen strukturiert vor." },
            "include_source": { "type": "boolean", "default": false,
                "description": "Zusätzlich source_html mit dem unveränderten Quelltext (EditorData: Inline-Skripte, Platzhalter, Kommentare). Der normale Body ist die gerenderte Fassung. Nur zum Bearbeiten von Vorlagen-Entwürfen auf true setzen." },
            "include_all_recipients": { "type": "boolean", "default": false,
                "description": "false: 'recipients_count'/'cc_count'/'bcc_count' immer + Listen bei >10 gekürzt (Kontext-Schutz). true = vollständige Listen." }
          }
        }
        """).RootElement.Clone(),

        ["get_thread"] = JsonDocument.Parse("""
        {
          "type": "object",
          "properties": {
            "item_id": { "type": "integer",
                         "description": "Anker-Item-ID; effizientester Weg (kein Lookup nötig)." },
            "thread_number": { "type": "string",
                               "description": "Alternative: Vorgangsnummer (z.B. 'D-0000000109-10'). Wenn nur diese gegeben, wird ein Anker-Item via Number-Suche ermittelt (1 zusätzlicher Call)." },
            "include_body_snippet":  { "type": "boolean", "default": true,
                "description": "300-Zeichen-Snippet pro Thread-Item. Default true (Thread-Kontext wichtig). Kosten: günstig." },
            "include_full_body":     { "type": "boolean", "default": false,
                "description": "Ungekürzte Bodies aller Thread-Items. TEUER (N+1 Get-Calls + große Texte). Vorzugsweise für Detail-Wünsche 'get_item' pro Mail nutzen." },
            "include_html":          { "type": "boolean", "default": false,
                "description": "HTML zusätzlich (nur mit include_full_body sinnvoll). Verdoppelt den Body-Output." },
            "include_remarks":       { "type": "boolean", "default": true,
                "description": "Anmerkungen pro Item. Default true, günstig." },
            "include_user_fields":   { "type": "boolean", "default": false,
                "description": "UserFields pro Item. Sehr teuer bei mehreren Mails." },
            "include_kind_specific": { "type": "boolean", "default": false,
                "description": "CC/BCC, Message-ID etc. pro Item. Teuer bei mehreren Mails. Roh-Header NICHT (siehe include_raw_header)." },
            "include_raw_header":    { "type": "boolean", "default": false,
                "description": "Roher E-Mail-Header zusätzlich. Default false — groß, selten nötig." },
            "include_all_recipients": { "type": "boolean", "default": false,
                "description": "false: 'recipients_count'/'cc_count'/'bcc_count' immer + Listen bei >10 gekürzt (Kontext-Schutz). true = vollständige Listen." },
            "limit": { "type": "integer", "default": 50, "minimum": 1, "maximum": 200,
                       "description": "Maximale Anzahl Thread-Items im Output. Bei längeren Threads wird 'truncated' gesetzt." }
          }
        }
        """).RootElement.Clone(),

        ["get_thread_last_modified"] = JsonDocument.Parse("""
        {
          "type": "object",
          "required": ["thread_number"],
          "properties": {
            "thread_number": { "type": "string" }
          }
        }
        """).RootElement.Clone(),

        ["count_items"] = JsonDocument.Parse("""
        {
          "type": "object",
          "properties": {
            "max_count": { "type": "integer", "default": 5000, "minimum": 1,
                           "description": "Soft-Cap: bis hierhin wird gezählt/gesammelt. Bei Erreichen exact=false." },
            "unbounded": { "type": "boolean", "default": false,
                           "description": "true = Cap aufheben und exakt bis zum Ende zählen (kann lange dauern)." },
            "search": { "type": "string", "description": "Volltext-Suchstring (Wortsuche)" },
            "search_in": { "type": "array",
                           "items": { "type": "string",
                                      "enum": ["address", "subject", "data", "number", "user_fields", "remarks", "attachments"] } },
            "groups": { "type": "array", "items": { "type": ["string","integer"] }, "description": "Gruppennamen oder -IDs" },
            "users":  { "type": "array", "items": { "type": ["string","integer"] }, "description": "Usernamen, IDs oder 'me'" },
            "topics": { "type": "array", "items": { "type": ["string","integer"] }, "description": "Topic-Namen, Pfade oder IDs" },
            "recipients_count_min": { "type": "integer", "minimum": 0,
              "description": "Nur Items mit mindestens so vielen Empfängern (entspricht recipients_count, z.B. Rundmails: recipients_count_min=20). Wertet der MCP selbst aus, siehe post_filter in der Antwort." },
            "recipients_count_max": { "type": "integer", "minimum": 0,
              "description": "Nur Items mit höchstens so vielen Empfängern (entspricht recipients_count). Wertet der MCP selbst aus." },
            "attachment_content_types": { "type": "array", "items": { "type": "string" },
              "description": "Nur Items mit mindestens einem Anhang dieses MIME-Typs. 'application/pdf' = exakt, 'image/*' = ganzer Haupttyp, 'pdf' = Subtyp oder Dateiendung. Setzt serverseitig must_have_flags=attachment vor; den MIME-Typ prüft der MCP selbst (ggf. mit Anhangsliste pro Item)." },
            "colors": { "type": "array", "items": { "type": ["string", "integer"] },
                        "description": "Nur Items MIT einer dieser Kennzeichnungen (Namen oder IDs, siehe list_colors). Nicht mit 'exclude_colors' kombinieren." },
            "kinds": { "type": "array",
                       "items": { "type": "string",
                                  "enum": ["email","fax","letter","message","call","appointment","task","note","contact","file"] } },
            "states": { "type": "array",
                        "items": { "type": "string",
                                   "enum": ["open","new","question","answer","done","forward","draft","rejected"] } },
            "priorities": { "type": "array",
                            "items": { "type": "string",
                                       "enum": ["lowest","low","normal","high","highest"] } },
            "must_have_flags":     { "type": "array", "items": { "type": "string" } },
            "must_not_have_flags": { "type": "array", "items": { "type": "string" } },
            "exclude_topics": { "type": "array", "items": { "type": ["string","integer"] },
                                 "description": "Themen AUSSCHLIESSEN (inkl. Unterthemen) - 'alles ausser X'. Themenlose Items bleiben drin. Nicht mit 'topics' kombinieren." },
            "exclude_groups": { "type": "array", "items": { "type": ["string","integer"] },
                                 "description": "Gruppen AUSSCHLIESSEN (inkl. Untergruppen). Nicht mit 'groups' kombinieren." },
            "exclude_users": { "type": "array", "items": { "type": ["string","integer"] },
                                "description": "Bearbeiter AUSSCHLIESSEN ('me' erlaubt). Unzugewiesene Items bleiben drin. Nicht mit 'users' kombinieren." },
            "exclude_colors": { "type": "array", "items": { "type": ["string","integer"] },
                                 "description": "Kennzeichnungen AUSSCHLIESSEN. Items ohne Kennzeichnung bleiben drin. Nicht mit 'colors' kombinieren." },
            "date_range": {
              "type": "object",
              "properties": {
                "field": { "type": "string", "enum": ["start_date","end_date","created","modified"] },
                "from":  { "description": "Unix-Timestamp oder ISO-Datum" },
                "to":    { "description": "Unix-Timestamp oder ISO-Datum" },
                "from_op": { "type": "string", "enum": ["lt","le","eq","gt","ge"] },
                "to_op":   { "type": "string", "enum": ["lt","le","eq","gt","ge"] }
              }
            },
            "user_field_filters": {
              "type": "array",
              "items": {
                "type": "object",
                "properties": {
                  "field_name": { "type": "string" },
                  "field_id":   { "type": "integer" },
                  "op": { "type": "string", "enum": ["eq","neq","starts","not_starts","ends","not_ends","contains","not_contains","gt","ge","lt","le"] },
                  "value": { "type": "string" },
                  "combine": { "type": "string", "enum": ["and","or"] }
                }
              }
            }
          }
        }
        """).RootElement.Clone(),

        ["list_reminders"] = JsonDocument.Parse("""
        {
          "type": "object",
          "properties": {}
        }
        """).RootElement.Clone()
    };
}
