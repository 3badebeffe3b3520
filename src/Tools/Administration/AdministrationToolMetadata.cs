/*
 * Collects the German-language descriptions and the JSON input schemas for the administration
 * tools. These tools create, change, delete, list or read groups, user categories, filters,
 * user-defined fields, text blocks, signatures and templates. Each description is a public
 * constant, and callers pair it with its schema by the tool name. The schemas are parsed once,
 * when the class is first used, into a read-only dictionary keyed with ordinal comparison, so a
 * lookup only matches the exact, case-sensitive tool name. Update, delete and get schemas require
 * the field that identifies the target object, and the create schemas carry create_anyway. If any
 * schema literal fails to parse, the static initialisation throws, so the first access to the
 * class fails with a TypeInitializationException.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Greyhound.Mcp.Tools.Administration;

/// <summary>
/// Tool-Namen, Beschreibungen und Schemas der Verwaltungs-Tools.
/// </summary>
public static class AdministrationToolMetadata
{
    /// <summary>
    /// Parses one schema literal and returns its root element. Clone copies the element out of the
    /// parsed JsonDocument, so the stored element stays valid independently of that document.
    /// Malformed JSON makes JsonDocument.Parse throw a JsonException.
    /// </summary>
    private static JsonElement Schema(string json) =>
        JsonDocument.Parse(json).RootElement.Clone();

    /// <summary>Beschreibung von create_group.</summary>
    public const string CreateGroupDescription =
        "Legt eine neue Gruppe an (z.B. Abteilung oder Postfach wie 'RETOUREN' mit retouren@firma.de).\n\n" +
        "Gruppen sind hierarchisch: parent (Name, vollständiger Pfad oder ID einer bestehenden Gruppe) macht die neue Gruppe zur Untergruppe. email, phone, fax, mobile, postal_address, description und force_topic sind optional. Telefon-, Fax- und Mobilnummern bestehen aus Ziffern mit optionalem führendem + (Leerzeichen, Klammern und Bindestriche werden entfernt) oder haben die Form Name <Nummer>. Welche Mitarbeiter in der Gruppe arbeiten, steuern ihre Benutzergruppen (categories, siehe list_categories); einzelne Mitglieder lassen sich nicht direkt zuordnen.\n\n" +
        "Sichtbarkeit: Gruppen werden systemweit angelegt und über Benutzergruppen (categories, siehe list_categories) gesteuert. Ohne CategoryRef sieht niemand die Gruppe. categories akzeptiert Namen oder IDs. Ohne categories sucht das Tool die Kategorie 'Alle Mitarbeiter'; fehlt sie, wird NICHT angelegt, sondern status='need_categories' mit available_categories zurückgegeben. Dann beim Nutzer nachfragen und mit categories=[...] erneut aufrufen.\n\n" +
        "Duplikate: Existiert der Name auf derselben Ebene bereits, liefert das Tool status='duplicate' mit den bestehenden IDs und Pfaden und legt nichts an. Mit create_anyway=true kann das Anlegen ausdrücklich erzwungen werden. Nach erfolgreichem Anlegen wird der Gruppenkatalog aktualisiert (set_item_group kennt die Gruppe sofort); die Rückgabe enthält status='created', id, name, path, email, parent_ref, category_refs, description, phone, fax, mobile, postal_address und force_topic.";

    /// <summary>Beschreibung von update_group.</summary>
    public const string UpdateGroupDescription =
        "Ändert eine bestehende Gruppe: Name, übergeordnete Gruppe, Sichtbarkeits-Kategorien, E-Mail-Adresse, Telefon, Fax, Mobil, Postanschrift, Beschreibung und/oder force_topic.\n\n" +
        "group ist Pflicht (Name, vollständiger Pfad oder ID; bei mehrdeutigen Namen Pfad oder ID angeben, siehe list_groups). Nur übergebene Felder werden geändert, alles andere bleibt. parent verschiebt die Gruppe (Name, Pfad oder ID); parent='none' (oder 0) macht sie zu einer Gruppe der obersten Ebene. Eine Gruppe kann nicht unter sich selbst oder eine ihrer Untergruppen verschoben werden. Nummern wie bei create_group. categories ERSETZT die Sichtbarkeits-Kategorien vollständig (Namen oder IDs, nicht leer).\n\n" +
        "Existiert der neue Name auf der Zielebene bereits, kommt der Fehler 'duplicate' mit den bestehenden Einträgen.\n\n" +
        "Ablauf: Gruppe sperren, aktuellen Stand lesen, Änderungen übernehmen, speichern und IMMER wieder entsperren (auch bei Fehlern). Danach wird nachgelesen: Ist eine Änderung nicht angekommen, kommt der Fehler 'update_not_applied' mit fields_not_applied statt ok. Die Rückgabe enthält status='updated', id, name, path, email, parent_ref, category_refs, description, phone, fax, mobile, postal_address, force_topic und updated_fields; der Gruppenkatalog wird aktualisiert.";

    /// <summary>Beschreibung von delete_group.</summary>
    public const string DeleteGroupDescription =
        "Löscht eine Gruppe endgültig.\n\n" +
        "Vor dem Aufruf Name/Pfad und ID anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. Hinweis an den Nutzer: Items, Filter und Signaturen, die auf die Gruppe verweisen, verlieren diese Zuordnung. group ist Pflicht (Name, vollständiger Pfad oder ID).\n\n" +
        "Hat die Gruppe Untergruppen, wird NICHT gelöscht, sondern der Fehler 'has_children' mit der Liste der Untergruppen geliefert — erst diese löschen oder mit update_group verschieben.\n\n" +
        "Ablauf: sperren, löschen, entsperren. Danach wird geprüft, ob die Gruppe wirklich weg ist; existiert sie weiter, kommt der Fehler 'delete_not_performed' statt ok. Die Rückgabe enthält status='deleted', id, name und path; der Gruppenkatalog wird aktualisiert.";

    /// <summary>Beschreibung von list_categories.</summary>
    public const string ListCategoriesDescription =
        "Listet die Benutzergruppen (Kategorien) mit id, name und users (Mitglieder mit id und name).\n\n" +
        "Benutzergruppen legen fest, welche Mitarbeiter eine Gruppe, einen Filter oder einen Textbaustein sehen und damit arbeiten: Wer Mitglied einer Gruppe sein soll, wird über die categories der Gruppe gesteuert. Standard ist 'Alle Mitarbeiter'. query (optional) filtert nach Namensbestandteil, Groß-/Kleinschreibung egal. Vor create_group, create_filter oder create_textblock mit categories=[...] hiermit die passenden Namen oder IDs ermitteln.";

    /// <summary>Beschreibung von create_filter.</summary>
    public const string CreateFilterDescription =
        "Legt einen neuen Filter (gespeicherte Suche / Ansicht) an, z.B. 'RETOUREN' für alle offenen E-Mails der Gruppe RETOUREN.\n\n" +
        "Filter sind hierarchisch: parent (Name, vollständiger Pfad oder ID eines bestehenden Filters, siehe lookup_filter) legt den neuen Filter darunter an.\n\n" +
        "Kriterien (alle optional; verschiedene Kriterien gelten zusammen, innerhalb einer Liste genügt ein Treffer):\n" +
        "- groups, users, topics, colors: Namen, Pfade oder IDs (siehe list_groups, list_users, list_topics, list_colors). Mehrdeutige Namen führen zu einem Fehler statt einer geratenen Auswahl.\n" +
        "- states: open, new, question, answer, done, forward, draft, rejected.\n" +
        "- kinds: email, fax, letter, message, call, appointment, task, note, contact, file.\n" +
        "- priorities: lowest, low, normal, high, highest.\n" +
        "- flags: Objekt mit Merkmalen als Schlüssel: true = Item MUSS das Merkmal haben, false = Item darf es NICHT haben, null = kein Kriterium, z.B. {\"escalated\": true, \"spam\": false}. Merkmale: read, deleted (= im Papierkorb, siehe set_item_trash), escalated, spam, failure, waiting, unsent, attachment, recurrence, unclassifiable, remarks.\n" +
        "- search: {text, fields}: Suchtext und die Felder, in denen gesucht wird (address, subject, data, number, userFields, remarks, attachments); ohne fields wird in address, subject und data gesucht. address durchsucht alle Adressen des Items (Absender, Empfänger, CC); nur auf den Empfänger einschränken lässt sich die Suche nicht.\n" +
        "- date: Zeitraum relativ zu jetzt in Tagen, {from, to, field}: negativ = Vergangenheit, positiv = Zukunft, 0 = jetzt, Kommazahlen erlaubt (0.5 = 12 Stunden). Beispiele: letzte 7 Tage {\"from\": -7, \"to\": 0}; nächste 7 Tage {\"from\": 0, \"to\": 7}; älter als 30 Tage {\"to\": -30}; from muss vor to liegen. field ist das geprüfte Datum: startDate (Datum bzw. Beginn, Standard), endDate (Ende bzw. Fälligkeit), created (erstellt), modified (geändert). Entspricht im GREYHOUND-Client 'Start- und Enddatum'.\n" +
        "- remind: Zeitraum der Erinnerung, {from, to} wie bei date (ohne field), z.B. Erinnerung in den nächsten 7 Tagen {\"from\": 0, \"to\": 7}.\n" +
        "- size_kb (Größe) als {min, max} in ganzen Kilobyte; beide Grenzen sind optional.\n" +
        "- userfield_conditions: Liste von {field, compare, value, combine}; field ist ein benutzerdefiniertes Feld (Name oder ID, siehe list_userfields); compare: equal, notEqual, starts, notStarts, ends, notEnds, contains, notContains, greater, greaterEqual, less, lessEqual; combine (and/or, Standard and) verknüpft mit der vorherigen Bedingung; die Reihenfolge der Liste bleibt erhalten.\n" +
        "Unbekannte Werte führen zu einem Fehler mit der Liste der erlaubten Werte; es wird nichts angelegt.\n\n" +
        "Sichtbarkeit: categories (Benutzergruppen, Namen oder IDs, siehe list_categories) steuert, wer den Filter sieht. Ohne categories sucht das Tool die Kategorie 'Alle Mitarbeiter'; fehlt sie, wird NICHT angelegt, sondern status='need_categories' mit available_categories zurückgegeben.\n\n" +
        "Darstellung (optional): icon übernimmt das Symbol eines anderen Filters (Name, Pfad oder ID); icon='' entfernt es. position legt die Stelle unter den Filtern desselben übergeordneten Filters fest: \"first\", \"last\", {\"before\": Filter} oder {\"after\": Filter}; ohne position steht ein neuer Filter oben.\n\n" +
        "Verhalten im GREYHOUND-Client wie bei dort angelegten Filtern: Beim Anklicken ersetzt der Filter die aktuelle Auswahl an Gruppen, Bearbeitern, Themen und Kennzeichnungen durch seine eigene (ohne eigene Liste: keine Einschränkung), und neben dem Filter werden Gesamt- und Ungelesen-Zähler angezeigt.\n\n" +
        "Duplikate: Existiert der Name auf derselben Ebene bereits, liefert das Tool status='duplicate' mit den bestehenden IDs und Pfaden und legt nichts an. Mit create_anyway=true kann das Anlegen ausdrücklich erzwungen werden. Die Rückgabe enthält status='created', id, name, path, parent_ref und ALLE Kriterien als Namen (wie get_filter).";

    /// <summary>Beschreibung von update_filter.</summary>
    public const string UpdateFilterDescription =
        "Ändert einen bestehenden Filter: Name, übergeordneter Filter, Sichtbarkeits-Kategorien und/oder Kriterien (groups, users, topics, colors, states, kinds, priorities, flags, search, date, remind, size_kb, userfield_conditions, icon, position; Werte wie bei create_filter).\n\n" +
        "filter ist Pflicht (Name, vollständiger Pfad oder ID; siehe lookup_filter). Nur übergebene Felder werden geändert, alles andere bleibt. Jede übergebene Liste ERSETZT den bisherigen Wert vollständig; eine leere Liste entfernt das Kriterium. Soll nur ergänzt werden (z.B. 'zusätzlich Fax'), ZUERST get_filter aufrufen und die vollständige neue Liste übergeben. Ausnahmen: flags ändert nur die genannten Merkmale (null entfernt eines), alle anderen bleiben. search ohne fields behält die gespeicherten Felder; search mit text='' entfernt die Suche. Bei date und remind ändern sich nur from, to bzw. field, die übergeben werden; from=null bzw. to=null entfernt die Grenze. Bei size_kb ändert sich nur die übergebene Grenze; null oder 0 entfernt sie. parent='none' (oder 0) verschiebt auf die oberste Ebene; ein Filter kann nicht unter sich selbst oder einen seiner Unterfilter verschoben werden. categories ERSETZT die Sichtbarkeits-Kategorien (nicht leer).\n\n" +
        "Ablauf: Filter sperren, aktuellen Stand lesen, Änderungen übernehmen, speichern und IMMER wieder entsperren (auch bei Fehlern). Danach wird nachgelesen: Ist eine Änderung nicht angekommen, kommt der Fehler 'update_not_applied' mit fields_not_applied statt ok. Die Rückgabe enthält status='updated', alle Kriterien als Namen (wie get_filter) und updated_fields.";

    /// <summary>Beschreibung von delete_filter.</summary>
    public const string DeleteFilterDescription =
        "Löscht einen Filter endgültig.\n\n" +
        "Vor dem Aufruf Name/Pfad und ID anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. filter ist Pflicht (Name, vollständiger Pfad oder ID; siehe lookup_filter).\n\n" +
        "Hat der Filter Unterfilter, wird NICHT gelöscht, sondern der Fehler 'has_children' mit der Liste der Unterfilter geliefert — erst diese löschen oder mit update_filter verschieben.\n\n" +
        "Ablauf: sperren, löschen, entsperren. Danach wird geprüft, ob der Filter wirklich weg ist; existiert er weiter, kommt der Fehler 'delete_not_performed' statt ok. Die Rückgabe enthält status='deleted', id, name und path.";

    /// <summary>Beschreibung von get_filter.</summary>
    public const string GetFilterDescription =
        "Liest einen Filter mit allen Kriterien.\n\n" +
        "filter ist Pflicht (Name, vollständiger Pfad oder ID; siehe lookup_filter). Die Rückgabe enthält id, name, path, parent_ref, categories, groups, users, topics, colors (jeweils als Liste mit id und name), states, kinds, priorities (als Namen), flags (Merkmal → true/false; auch interne Merkmale, die im GREYHOUND-Client gesetzt wurden), search ({text, fields} oder null), date ({from, to, field} oder null; to_field nur, wenn Beginn und Ende verschiedene Datumsfelder prüfen), remind ({from, to} oder null), size_kb ({min, max} oder null) und userfield_conditions — in derselben Form, die update_filter erwartet. Zusätzlich (nur lesend): replaces_selection (für welche Listen der Filter beim Anklicken die Auswahl ersetzt: groups, users, topics, colors; fehlende werden mit der aktuellen Auswahl kombiniert) counts (total, unread: angezeigte Zähler), has_icon und position ({index, count, after, before}: Stelle unter den Filtern desselben übergeordneten Filters, index 1 = oben; after und before nennen die Nachbarn mit id und name). Vor einer Änderung, die eine Liste nur ergänzen oder verkleinern soll, immer zuerst get_filter aufrufen.";

    /// <summary>Beschreibung von create_userfield.</summary>
    public const string CreateUserfieldDescription =
        "Legt ein neues benutzerdefiniertes Feld an (z.B. 'Retourennummer' für E-Mails).\n\n" +
        "name und data_type sind Pflicht. data_type: string, integer (ganze Zahl, 64 Bit), boolean, dateTime, float, currency, list. Bei list sind values die Auswahlwerte (Liste von Texten in der gewünschten Reihenfolge; ein leerer Eintrag ergibt eine leere Auswahl). kinds legt fest, für welche Arten das Feld gilt: email, fax, letter, message, call, appointment, task, note, contact, file, user. visible: yes (Standard) oder no. condition macht das Feld nur unter einer Bedingung sichtbar, Form Feldname=Wert oder Feldname=Wert1, Wert2 (z.B. 'Belegtyp=Rechnung, Gutschrift'; bei Ja/Nein-Feldern -1 für ja); visible='no' zusammen mit condition ist ein Fehler. recognition ({regex, match, remove_chars}, optional) erkennt den Wert automatisch im Text des Items: regex ist der reguläre Ausdruck, match legt fest, welcher Teil übernommen wird ($0 = ganzer Treffer, Standard; $1 = erste Gruppe), remove_chars sind Zeichen, die danach entfernt werden. Optional: description, read_only, highlight.\n\n" +
        "Unbekannte Werte führen zu einem Fehler mit der Liste der erlaubten Werte; es wird nichts angelegt. Existiert ein Feld mit gleichem Namen, liefert das Tool status='duplicate' und legt nichts an; mit create_anyway=true kann das Anlegen erzwungen werden. Nach dem Anlegen wird der Feldkatalog aktualisiert (set_item_userfield kennt das Feld sofort). Die Rückgabe enthält status='created', id, name, description, data_type, kinds, visible, condition, values, recognition, read_only und highlight.";

    /// <summary>Beschreibung von update_userfield.</summary>
    public const string UpdateUserfieldDescription =
        "Ändert ein bestehendes benutzerdefiniertes Feld: Name, Datentyp, Beschreibung, Arten, Sichtbarkeit, Bedingung, Auswahlwerte, automatische Erkennung, Schreibschutz und/oder Hervorhebung (Werte wie bei create_userfield).\n\n" +
        "userfield ist Pflicht (Name oder ID, siehe list_userfields). Nur übergebene Felder werden geändert. kinds und values ERSETZEN die bisherigen Werte vollständig. condition='' entfernt die Bedingung (das Feld ist dann sichtbar, außer bei visible='no'). Bei recognition ändern sich nur die übergebenen Teile. Achtung: Ein geänderter data_type kann bestehende Werte unbrauchbar machen — vorher beim Nutzer nachfragen.\n\n" +
        "Systemfelder schützen einzelne Eigenschaften: Ist eine übergebene Eigenschaft geschützt, wird NICHTS geändert und der Fehler 'field_protected' mit protected_fields geliefert.\n\n" +
        "Ablauf: Feld sperren, aktuellen Stand lesen, Änderungen übernehmen, speichern und IMMER wieder entsperren (auch bei Fehlern). Danach wird nachgelesen: Ist eine Änderung nicht angekommen, kommt der Fehler 'update_not_applied' mit fields_not_applied statt ok. Die Rückgabe enthält status='updated', id, name, description, data_type, kinds, visible, condition, values, recognition, read_only, highlight und updated_fields; der Feldkatalog wird aktualisiert.";

    /// <summary>Beschreibung von delete_userfield.</summary>
    public const string DeleteUserfieldDescription =
        "Löscht ein benutzerdefiniertes Feld endgültig, einschließlich der in Items gespeicherten Werte dieses Feldes.\n\n" +
        "Vor dem Aufruf Name und ID anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. userfield ist Pflicht (Name oder ID, siehe list_userfields). Geschützte Systemfelder werden nicht gelöscht (Fehler 'field_protected').\n\n" +
        "Ablauf: sperren, löschen, entsperren. Danach wird geprüft, ob das Feld wirklich weg ist; existiert es weiter, kommt der Fehler 'delete_not_performed' statt ok. Die Rückgabe enthält status='deleted', id und name; der Feldkatalog wird aktualisiert.";

    /// <summary>Beschreibung von create_textblock.</summary>
    public const string CreateTextblockDescription =
        "Legt einen neuen Textbaustein an (z.B. Antwortvorlage 'Retoure eingegangen').\n\n" +
        "Textbausteine sind hierarchisch: parent (Name, vollständiger Pfad oder ID, siehe list_textblocks) legt den Baustein in diesem Ordner an. Ohne content entsteht ein leerer Baustein, der als Ordner dient. content ist HTML oder Klartext: HTML wird unverändert gespeichert und die Klartext-Fassung daraus abgeleitet; Klartext wird mit GREYHOUND-Zeilenumbrüchen (CRLF) gespeichert und die HTML-Fassung daraus erzeugt (Zeilenumbrüche werden zu <br>). Platzhalter wie [$User.FormattedName] bleiben in beiden Fassungen erhalten. Optional: subject (Betreff), keywords (Suchbegriffe), shortcut (Kürzel), auto_text.\n\n" +
        "Sichtbarkeit: categories (Benutzergruppen, Namen oder IDs, siehe list_categories) steuert, wer den Baustein sieht. Ohne categories sucht das Tool die Kategorie 'Alle Mitarbeiter'; fehlt sie, wird NICHT angelegt, sondern status='need_categories' mit available_categories zurückgegeben.\n\n" +
        "Duplikate: Existiert der Name auf derselben Ebene bereits, liefert das Tool status='duplicate' und legt nichts an; mit create_anyway=true kann das Anlegen erzwungen werden. Die Rückgabe enthält status='created', id, name, path, parent_ref, category_refs und subject.";

    /// <summary>Beschreibung von update_textblock.</summary>
    public const string UpdateTextblockDescription =
        "Ändert einen bestehenden Textbaustein: Name, Ordner, Sichtbarkeits-Kategorien, Betreff, Inhalt, Suchbegriffe, Kürzel und/oder auto_text.\n\n" +
        "textblock ist Pflicht (Name, vollständiger Pfad oder ID, siehe list_textblocks). Nur übergebene Felder werden geändert; content ersetzt beide Fassungen (HTML und Klartext, wie bei create_textblock). parent verschiebt den Baustein; parent='none' (oder 0) verschiebt auf die oberste Ebene, aber nicht unter sich selbst oder einen enthaltenen Baustein. categories ERSETZT die Sichtbarkeits-Kategorien (nicht leer). Das Lesen zählt nicht als Verwendung.\n\n" +
        "Ablauf: Baustein sperren, aktuellen Stand lesen, Änderungen übernehmen, speichern und IMMER wieder entsperren (auch bei Fehlern). Danach wird nachgelesen: Ist eine Änderung nicht angekommen, kommt der Fehler 'update_not_applied' mit fields_not_applied statt ok. Die Rückgabe enthält status='updated', id, name, path, parent_ref, category_refs, subject und updated_fields.";

    /// <summary>Beschreibung von delete_textblock.</summary>
    public const string DeleteTextblockDescription =
        "Löscht einen Textbaustein endgültig.\n\n" +
        "Vor dem Aufruf Name/Pfad und ID anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. textblock ist Pflicht (Name, vollständiger Pfad oder ID, siehe list_textblocks).\n\n" +
        "Enthält der Baustein (als Ordner) weitere Bausteine, wird NICHT gelöscht, sondern der Fehler 'has_children' mit der Liste geliefert — erst diese löschen oder mit update_textblock verschieben.\n\n" +
        "Ablauf: sperren, löschen, entsperren. Danach wird geprüft, ob der Baustein wirklich weg ist; existiert er weiter, kommt der Fehler 'delete_not_performed' statt ok. Die Rückgabe enthält status='deleted', id, name und path.";

    /// <summary>Beschreibung von list_signatures.</summary>
    public const string ListSignaturesDescription =
        "Listet die Signaturen mit id, name, kinds und groups (Gruppenzuordnungen mit default_for; id 0 'Systemstandard' = Standard für alle Gruppen).\n\n" +
        "query (optional) filtert nach Namensbestandteil, Groß-/Kleinschreibung egal. include_content=true liefert zusätzlich content (HTML, sonst Klartext) — vor einer inhaltlichen Änderung mit update_signature zuerst lesen und den geänderten Inhalt vollständig übergeben. Vor update_signature oder delete_signature hiermit Name und ID ermitteln.";

    /// <summary>Beschreibung von create_signature.</summary>
    public const string CreateSignatureDescription =
        "Legt eine neue Signatur an (z.B. E-Mail-Signatur für die Gruppe RETOUREN).\n\n" +
        "name und content sind Pflicht. content ist HTML oder Klartext: HTML wird unverändert gespeichert und die Klartext-Fassung daraus abgeleitet; Klartext wird mit GREYHOUND-Zeilenumbrüchen (CRLF) gespeichert und die HTML-Fassung daraus erzeugt (Zeilenumbrüche werden zu <br>). Platzhalter wie [$User.FormattedName] bleiben in beiden Fassungen erhalten. kinds legt fest, für welche Arten die Signatur verwendet werden kann: email, fax, letter, message, call, appointment, task, note, contact, file.\n\n" +
        "groups ordnet die Signatur Gruppen zu: jeder Eintrag ist ein Objekt {group, default_for}, z.B. {\"group\": \"RETOUREN\", \"default_for\": [\"email\"]}; group ist Name, Pfad oder ID (siehe list_groups), default_for (Arten wie bei kinds, optional) macht die Signatur für diese Arten zur Standard-Signatur der Gruppe; jede Art in default_for muss auch in kinds der Signatur enthalten sein, sonst kommt ein Fehler. Mehrdeutige Gruppennamen führen zu einem Fehler statt einer geratenen Auswahl.\n\n" +
        "Existiert eine Signatur mit gleichem Namen, liefert das Tool status='duplicate' und legt nichts an; mit create_anyway=true kann das Anlegen erzwungen werden. Die Rückgabe enthält status='created', id, name, kinds und groups.";

    /// <summary>Beschreibung von update_signature.</summary>
    public const string UpdateSignatureDescription =
        "Ändert eine bestehende Signatur: Name, Inhalt, Arten und/oder Gruppenzuordnungen (Werte wie bei create_signature).\n\n" +
        "signature ist Pflicht (Name oder ID, siehe list_signatures). Nur übergebene Felder werden geändert; content ersetzt beide Fassungen (HTML und Klartext, wie bei create_signature). kinds und groups ERSETZEN die bisherigen Werte vollständig — sollen nur Zuordnungen ergänzt werden, zuerst list_signatures aufrufen und die vollständige neue Liste übergeben.\n\n" +
        "Ablauf: Signatur sperren, aktuellen Stand lesen, Änderungen übernehmen, speichern und IMMER wieder entsperren (auch bei Fehlern). Danach wird nachgelesen: Ist eine Änderung nicht angekommen, kommt der Fehler 'update_not_applied' mit fields_not_applied statt ok. Die Rückgabe enthält status='updated', id, name, kinds, groups und updated_fields.";

    /// <summary>Beschreibung von delete_signature.</summary>
    public const string DeleteSignatureDescription =
        "Löscht eine Signatur endgültig.\n\n" +
        "Vor dem Aufruf Name und ID anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. Hinweis an den Nutzer: Gruppen, für die sie Standard-Signatur ist, haben danach keine Standard-Signatur mehr. signature ist Pflicht (Name oder ID, siehe list_signatures).\n\n" +
        "Ablauf: sperren, löschen, entsperren. Danach wird geprüft, ob die Signatur wirklich weg ist; existiert sie weiter, kommt der Fehler 'delete_not_performed' statt ok. Die Rückgabe enthält status='deleted', id und name.";

    /// <summary>Beschreibung von list_templates.</summary>
    public const string ListTemplatesDescription =
        "Listet die Vorlagen (Briefpapier/Layout für Briefe, Faxe, E-Mails usw.) mit id, name, kinds und groups (Gruppenzuordnungen mit default_for; id 0 'Systemstandard' = Standard für alle Gruppen, bleibt bei update_template erhalten).\n\n" +
        "Ohne Filter werden alle Vorlagen geliefert. include_content=true liefert zusätzlich first_page, next_page und content (jeweils HTML, sonst Klartext); das ist die Vorlage für eigene Seiten mit der Layout-Regel #document (z.B. query='Standardvorlage'). Optional filtern: query (Namensbestandteil), group (Name, Pfad oder ID, siehe list_groups) liefert nur Vorlagen, die dieser Gruppe zugeordnet sind; kind (EINE Art: email, fax, letter, message, call, appointment, task, note, contact, file) nur Vorlagen, deren kinds diese Art enthalten. Vor update_template oder delete_template hiermit Name und ID ermitteln.";

    /// <summary>Beschreibung von create_template.</summary>
    public const string CreateTemplateDescription =
        "Legt eine neue Vorlage an (Briefpapier/Layout).\n\n" +
        "name ist Pflicht. Eine Vorlage besteht aus drei Teilen: erste Seite (first_page), Folgeseiten (next_page) und Inhalt (content). Jeder Teil ist HTML oder Klartext; HTML wird unverändert gespeichert und die Klartext-Fassung daraus abgeleitet, Klartext wird mit GREYHOUND-Zeilenumbrüchen (CRLF) gespeichert und die HTML-Fassung daraus erzeugt. first_page und next_page müssen HTML sein und die Layout-Regel #document der Standardvorlage behalten, sonst kommt ein Fehler; die Standardseite liefert list_templates(query='Standardvorlage', include_content=true). Wer nur den Inhalt ändern will, lässt sie weg. Optional: font_name, font_size (Schriftgrößenstufe wie im GREYHOUND-Client, Standard 2 = 10 pt), paragraph_size. Ohne Angaben entsteht die GREYHOUND-Standardvorlage für DIN A4 (Tahoma, Stufe 2). kinds legt fest, für welche Arten die Vorlage verwendet werden kann: email, fax, letter, message, call, appointment, task, note, contact, file.\n\n" +
        "groups ordnet die Vorlage Gruppen zu: jeder Eintrag ist ein Objekt {group, default_for}, z.B. {\"group\": \"RETOUREN\", \"default_for\": [\"letter\"]}; group ist Name, Pfad oder ID, default_for (optional) macht die Vorlage für diese Arten zur Standard-Vorlage der Gruppe; jede Art in default_for muss auch in kinds der Vorlage enthalten sein, sonst kommt ein Fehler. Mehrdeutige Gruppennamen führen zu einem Fehler statt einer geratenen Auswahl.\n\n" +
        "Existiert eine Vorlage mit gleichem Namen, liefert das Tool status='duplicate' und legt nichts an; mit create_anyway=true kann das Anlegen erzwungen werden. Die Rückgabe enthält status='created', id, name, kinds, groups, font_name, font_size und paragraph_size.";

    /// <summary>Beschreibung von update_template.</summary>
    public const string UpdateTemplateDescription =
        "Ändert eine bestehende Vorlage: Name, Arten, Gruppenzuordnungen, Schrift, Absatzgröße und/oder einzelne Inhaltsteile (Werte wie bei create_template).\n\n" +
        "template ist Pflicht (Name oder ID, siehe list_templates). Nur übergebene Felder werden geändert; jeder Inhaltsteil (z.B. nur first_page) wird einzeln ersetzt (HTML und Klartext, wie bei create_template), alle anderen Teile bleiben unverändert. kinds und groups ERSETZEN die bisherigen Werte vollständig (die Systemstandard-Zuordnung bleibt erhalten) — sollen nur Zuordnungen ergänzt werden, zuerst list_templates aufrufen und die vollständige neue Liste übergeben. Für eine inhaltliche Änderung den bisherigen Teil mit list_templates(include_content=true) lesen.\n\n" +
        "Ablauf: Vorlage sperren, aktuellen Stand lesen, Änderungen übernehmen, speichern und IMMER wieder entsperren (auch bei Fehlern). Danach wird nachgelesen: Ist eine Änderung nicht angekommen, kommt der Fehler 'update_not_applied' mit fields_not_applied statt ok. Die Rückgabe enthält status='updated', id, name, kinds, groups, font_name, font_size, paragraph_size und updated_fields.";

    /// <summary>Beschreibung von delete_template.</summary>
    public const string DeleteTemplateDescription =
        "Löscht eine Vorlage endgültig.\n\n" +
        "Vor dem Aufruf Name und ID anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. Hinweis an den Nutzer: Gruppen, für die sie Standard-Vorlage ist, haben danach keine Standard-Vorlage mehr. template ist Pflicht (Name oder ID, siehe list_templates).\n\n" +
        "Ablauf: sperren, löschen, entsperren. Danach wird geprüft, ob die Vorlage wirklich weg ist; existiert sie weiter, kommt der Fehler 'delete_not_performed' statt ok. Die Rückgabe enthält status='deleted', id und name.";

    /// <summary>Tool-Name → vollständiges JSON-Schema.</summary>
    public static IReadOnlyDictionary<string, JsonElement> Schemas { get; } = new Dictionary<string, JsonElement>(StringComparer.Ordinal)
    {
        ["create_group"] = Schema("""
{"type":"object","required":["name"],"properties":{
  "name":{"type":"string","description":"Name der neuen Gruppe"},
  "email":{"type":"string","description":"E-Mail-Adresse der Gruppe"},
  "parent":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Übergeordnete Gruppe (Name, Pfad oder ID); leer = oberste Ebene"},
  "categories":{"type":"array","items":{"oneOf":[{"type":"string"},{"type":"integer"}]},"description":"Sichtbarkeits-Kategorien (Namen oder IDs); Standard 'Alle Mitarbeiter'"},
  "description":{"type":"string","description":"Beschreibung"},
  "phone":{"type":"string","description":"Telefon"},
  "fax":{"type":"string","description":"Fax"},
  "mobile":{"type":"string","description":"Mobil"},
  "postal_address":{"type":"string","description":"Postanschrift"},
  "force_topic":{"type":"boolean","description":"Thema bei Items dieser Gruppe erzwingen"},
  "create_anyway":{"type":"boolean","description":"Trotz gleichnamiger Gruppe auf derselben Ebene anlegen"}}}
"""),

        ["update_group"] = Schema("""
{"type":"object","required":["group"],"properties":{
  "group":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Zu ändernde Gruppe: Name, Pfad oder ID"},
  "name":{"type":"string","description":"Neuer Name"},
  "email":{"type":"string","description":"Neue E-Mail-Adresse"},
  "parent":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Neue übergeordnete Gruppe (Name, Pfad oder ID); 'none' oder 0 = oberste Ebene"},
  "categories":{"type":"array","minItems":1,"items":{"oneOf":[{"type":"string"},{"type":"integer"}]},"description":"Ersetzt die Sichtbarkeits-Kategorien (Namen oder IDs)"},
  "description":{"type":"string","description":"Neue Beschreibung"},
  "phone":{"type":"string","description":"Neues Telefon"},
  "fax":{"type":"string","description":"Neues Fax"},
  "mobile":{"type":"string","description":"Neues Mobil"},
  "postal_address":{"type":"string","description":"Neue Postanschrift"},
  "force_topic":{"type":"boolean","description":"Thema bei Items dieser Gruppe erzwingen"}}}
"""),

        ["delete_group"] = Schema("""
{"type":"object","required":["group"],"properties":{
  "group":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Zu löschende Gruppe: Name, Pfad oder ID"}}}
"""),

        ["list_categories"] = Schema("""
{"type":"object","properties":{
  "query":{"type":"string","description":"Optionaler Namensbestandteil"}}}
"""),

        ["create_filter"] = Schema("""
{"type":"object","required":["name"],"properties":{
  "name":{"type":"string","description":"Name des neuen Filters"},
  "parent":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Übergeordneter Filter (Name, Pfad oder ID); leer = oberste Ebene"},
  "categories":{"type":"array","items":{"oneOf":[{"type":"string"},{"type":"integer"}]},"description":"Sichtbarkeits-Kategorien (Namen oder IDs); Standard 'Alle Mitarbeiter'"},
  "groups":{"type":"array","items":{"oneOf":[{"type":"string"},{"type":"integer"}]},"description":"Gruppen (Namen, Pfade oder IDs)"},
  "users":{"type":"array","items":{"oneOf":[{"type":"string"},{"type":"integer"}]},"description":"Bearbeiter (Namen, Benutzernamen oder IDs)"},
  "topics":{"type":"array","items":{"oneOf":[{"type":"string"},{"type":"integer"}]},"description":"Themen (Namen, Pfade oder IDs)"},
  "colors":{"type":"array","items":{"oneOf":[{"type":"string"},{"type":"integer"}]},"description":"Kennzeichnungen (Namen oder IDs)"},
  "states":{"type":"array","items":{"type":"string","enum":["open","new","question","answer","done","forward","draft","rejected"]},"description":"Status"},
  "kinds":{"type":"array","items":{"type":"string","enum":["email","fax","letter","message","call","appointment","task","note","contact","file"]},"description":"Arten"},
  "priorities":{"type":"array","items":{"type":"string","enum":["lowest","low","normal","high","highest"]},"description":"Prioritäten"},
  "flags":{"type":"object","properties":{"read":{"type":["boolean","null"]},"deleted":{"type":["boolean","null"]},"escalated":{"type":["boolean","null"]},"spam":{"type":["boolean","null"]},"failure":{"type":["boolean","null"]},"waiting":{"type":["boolean","null"]},"unsent":{"type":["boolean","null"]},"attachment":{"type":["boolean","null"]},"recurrence":{"type":["boolean","null"]},"unclassifiable":{"type":["boolean","null"]},"remarks":{"type":["boolean","null"]}},"additionalProperties":false,"description":"Merkmale: true = Item muss es haben, false = Item darf es nicht haben"},
  "search":{"type":"object","required":["text"],"properties":{"text":{"type":"string"},"fields":{"type":"array","items":{"type":"string","enum":["address","subject","data","number","userFields","remarks","attachments"]}}},"description":"Suchtext und Felder; ohne fields: address, subject, data"},
  "date":{"type":"object","properties":{"from":{"type":["number","null"]},"to":{"type":["number","null"]},"field":{"type":"string","enum":["startDate","endDate","created","modified"]}},"additionalProperties":false,"description":"Zeitraum in Tagen relativ zu jetzt (negativ = Vergangenheit); field Standard startDate"},
  "remind":{"type":"object","properties":{"from":{"type":["number","null"]},"to":{"type":["number","null"]}},"additionalProperties":false,"description":"Erinnerungs-Zeitraum in Tagen relativ zu jetzt (negativ = Vergangenheit)"},
  "size_kb":{"type":"object","properties":{"min":{"type":["integer","null"]},"max":{"type":["integer","null"]}},"additionalProperties":false,"description":"Größe in Kilobyte"},
  "userfield_conditions":{"type":"array","items":{"type":"object","required":["field","compare"],"properties":{"field":{"oneOf":[{"type":"string"},{"type":"integer"}]},"compare":{"type":"string","enum":["equal","notEqual","starts","notStarts","ends","notEnds","contains","notContains","greater","greaterEqual","less","lessEqual"]},"value":{"type":"string"},"combine":{"type":"string","enum":["and","or"]}}},"description":"Bedingungen auf benutzerdefinierte Felder"},
  "icon":{"type":"string","description":"Symbol eines anderen Filters übernehmen (Name, Pfad oder ID); leer = Symbol entfernen"},
  "position":{"oneOf":[{"type":"string","enum":["first","last"]},{"type":"object","properties":{"before":{"type":"string","description":"Filter: Name, Pfad oder ID"},"after":{"type":"string","description":"Filter: Name, Pfad oder ID"}},"additionalProperties":false}],"description":"Stelle unter den Filtern desselben übergeordneten Filters"},
  "create_anyway":{"type":"boolean","description":"Trotz gleichnamigem Filter auf derselben Ebene anlegen"}}}
"""),

        ["update_filter"] = Schema("""
{"type":"object","required":["filter"],"properties":{
  "filter":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Zu ändernder Filter: Name, Pfad oder ID"},
  "name":{"type":"string","description":"Neuer Name"},
  "parent":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Neuer übergeordneter Filter (Name, Pfad oder ID); 'none' oder 0 = oberste Ebene"},
  "categories":{"type":"array","minItems":1,"items":{"oneOf":[{"type":"string"},{"type":"integer"}]},"description":"Ersetzt die Sichtbarkeits-Kategorien (Namen oder IDs)"},
  "groups":{"type":"array","items":{"oneOf":[{"type":"string"},{"type":"integer"}]},"description":"Ersetzt: Gruppen (Namen, Pfade oder IDs)"},
  "users":{"type":"array","items":{"oneOf":[{"type":"string"},{"type":"integer"}]},"description":"Ersetzt: Bearbeiter (Namen, Benutzernamen oder IDs)"},
  "topics":{"type":"array","items":{"oneOf":[{"type":"string"},{"type":"integer"}]},"description":"Ersetzt: Themen (Namen, Pfade oder IDs)"},
  "colors":{"type":"array","items":{"oneOf":[{"type":"string"},{"type":"integer"}]},"description":"Ersetzt: Kennzeichnungen (Namen oder IDs)"},
  "states":{"type":"array","items":{"type":"string","enum":["open","new","question","answer","done","forward","draft","rejected"]},"description":"Ersetzt: Status"},
  "kinds":{"type":"array","items":{"type":"string","enum":["email","fax","letter","message","call","appointment","task","note","contact","file"]},"description":"Ersetzt: Arten"},
  "priorities":{"type":"array","items":{"type":"string","enum":["lowest","low","normal","high","highest"]},"description":"Ersetzt: Prioritäten"},
  "flags":{"type":"object","properties":{"read":{"type":["boolean","null"]},"deleted":{"type":["boolean","null"]},"escalated":{"type":["boolean","null"]},"spam":{"type":["boolean","null"]},"failure":{"type":["boolean","null"]},"waiting":{"type":["boolean","null"]},"unsent":{"type":["boolean","null"]},"attachment":{"type":["boolean","null"]},"recurrence":{"type":["boolean","null"]},"unclassifiable":{"type":["boolean","null"]},"remarks":{"type":["boolean","null"]}},"additionalProperties":false,"description":"Nur die genannten Merkmale ändern sich: true = muss, false = darf nicht, null = Kriterium entfernen"},
  "search":{"type":"object","required":["text"],"properties":{"text":{"type":"string"},"fields":{"type":"array","items":{"type":"string","enum":["address","subject","data","number","userFields","remarks","attachments"]}}},"description":"Suchtext und Felder; text='' entfernt die Suche, ohne fields bleiben die gespeicherten Felder"},
  "date":{"type":"object","properties":{"from":{"type":["number","null"]},"to":{"type":["number","null"]},"field":{"type":"string","enum":["startDate","endDate","created","modified"]}},"additionalProperties":false,"description":"Zeitraum in Tagen relativ zu jetzt (negativ = Vergangenheit); field Standard startDate; nur übergebene Teile ändern sich, null entfernt eine Grenze"},
  "remind":{"type":"object","properties":{"from":{"type":["number","null"]},"to":{"type":["number","null"]}},"additionalProperties":false,"description":"Erinnerungs-Zeitraum in Tagen relativ zu jetzt (negativ = Vergangenheit); nur übergebene Teile ändern sich, null entfernt eine Grenze"},
  "size_kb":{"type":"object","properties":{"min":{"type":["integer","null"]},"max":{"type":["integer","null"]}},"additionalProperties":false,"description":"Größe in Kilobyte; nur übergebene Grenzen ändern sich, null oder 0 entfernt eine Grenze"},
  "userfield_conditions":{"type":"array","items":{"type":"object","required":["field","compare"],"properties":{"field":{"oneOf":[{"type":"string"},{"type":"integer"}]},"compare":{"type":"string","enum":["equal","notEqual","starts","notStarts","ends","notEnds","contains","notContains","greater","greaterEqual","less","lessEqual"]},"value":{"type":"string"},"combine":{"type":"string","enum":["and","or"]}}},"description":"Ersetzt: Bedingungen auf benutzerdefinierte Felder"},
  "icon":{"type":"string","description":"Symbol eines anderen Filters übernehmen (Name, Pfad oder ID); leer = Symbol entfernen"},
  "position":{"oneOf":[{"type":"string","enum":["first","last"]},{"type":"object","properties":{"before":{"type":"string","description":"Filter: Name, Pfad oder ID"},"after":{"type":"string","description":"Filter: Name, Pfad oder ID"}},"additionalProperties":false}],"description":"Stelle unter den Filtern desselben übergeordneten Filters"}}}
"""),

        ["delete_filter"] = Schema("""
{"type":"object","required":["filter"],"properties":{
  "filter":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Zu löschender Filter: Name, Pfad oder ID"}}}
"""),

        ["get_filter"] = Schema("""
{"type":"object","required":["filter"],"properties":{
  "filter":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Filter: Name, Pfad oder ID"}}}
"""),

        ["create_userfield"] = Schema("""
{"type":"object","required":["name","data_type"],"properties":{
  "name":{"type":"string","description":"Name des neuen Feldes"},
  "data_type":{"type":"string","enum":["string","integer","boolean","dateTime","float","currency","list"],"description":"Datentyp; integer = ganze Zahl (64 Bit)"},
  "description":{"type":"string","description":"Beschreibung"},
  "kinds":{"type":"array","items":{"type":"string","enum":["email","fax","letter","message","call","appointment","task","note","contact","file","user"]},"description":"Arten, für die das Feld gilt"},
  "visible":{"type":"string","enum":["no","yes"],"description":"Sichtbarkeit; Standard yes"},
  "condition":{"type":"string","description":"Sichtbarkeitsbedingung, z.B. Belegtyp=Rechnung, Gutschrift"},
  "values":{"type":"array","items":{"type":"string"},"description":"Auswahlwerte bei data_type=list, in Reihenfolge"},
  "recognition":{"type":"object","properties":{"regex":{"type":"string","description":"Regulärer Ausdruck"},"match":{"type":"string","description":"Übernommener Teil: $0 = ganzer Treffer, $1 = erste Gruppe"},"remove_chars":{"type":"string","description":"Danach zu entfernende Zeichen"}},"additionalProperties":false,"description":"Automatische Erkennung des Werts im Text des Items"},
  "read_only":{"type":"boolean","description":"Schreibgeschützt"},
  "highlight":{"type":"boolean","description":"Hervorheben"},
  "create_anyway":{"type":"boolean","description":"Trotz gleichnamigem Feld anlegen"}}}
"""),

        ["update_userfield"] = Schema("""
{"type":"object","required":["userfield"],"properties":{
  "userfield":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Zu änderndes Feld: Name oder ID"},
  "name":{"type":"string","description":"Neuer Name"},
  "data_type":{"type":"string","enum":["string","integer","boolean","dateTime","float","currency","list"],"description":"Datentyp; integer = ganze Zahl (64 Bit)"},
  "description":{"type":"string","description":"Beschreibung"},
  "kinds":{"type":"array","items":{"type":"string","enum":["email","fax","letter","message","call","appointment","task","note","contact","file","user"]},"description":"Ersetzt: Arten, für die das Feld gilt"},
  "visible":{"type":"string","enum":["no","yes"],"description":"Sichtbarkeit"},
  "condition":{"type":"string","description":"Sichtbarkeitsbedingung, z.B. Belegtyp=Rechnung, Gutschrift; leer = Bedingung entfernen"},
  "values":{"type":"array","items":{"type":"string"},"description":"Ersetzt: Auswahlwerte bei data_type=list"},
  "recognition":{"type":"object","properties":{"regex":{"type":"string","description":"Regulärer Ausdruck"},"match":{"type":"string","description":"Übernommener Teil: $0 = ganzer Treffer, $1 = erste Gruppe"},"remove_chars":{"type":"string","description":"Danach zu entfernende Zeichen"}},"additionalProperties":false,"description":"Automatische Erkennung des Werts im Text des Items"},
  "read_only":{"type":"boolean","description":"Schreibgeschützt"},
  "highlight":{"type":"boolean","description":"Hervorheben"}}}
"""),

        ["delete_userfield"] = Schema("""
{"type":"object","required":["userfield"],"properties":{
  "userfield":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Zu löschendes Feld: Name oder ID"}}}
"""),

        ["create_textblock"] = Schema("""
{"type":"object","required":["name"],"properties":{
  "name":{"type":"string","description":"Name des neuen Textbausteins"},
  "parent":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Ordner (Name, Pfad oder ID); leer = oberste Ebene"},
  "categories":{"type":"array","items":{"oneOf":[{"type":"string"},{"type":"integer"}]},"description":"Sichtbarkeits-Kategorien (Namen oder IDs); Standard 'Alle Mitarbeiter'"},
  "subject":{"type":"string","description":"Betreff"},
  "content":{"type":"string","description":"Inhalt als HTML oder Klartext; die andere Fassung wird abgeleitet"},
  "keywords":{"type":"string","description":"Suchbegriffe"},
  "shortcut":{"type":"string","description":"Kürzel"},
  "auto_text":{"type":"string","description":"Auto-Text"},
  "create_anyway":{"type":"boolean","description":"Trotz gleichnamigem Textbaustein auf derselben Ebene anlegen"}}}
"""),

        ["update_textblock"] = Schema("""
{"type":"object","required":["textblock"],"properties":{
  "textblock":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Zu ändernder Textbaustein: Name, Pfad oder ID"},
  "name":{"type":"string","description":"Neuer Name"},
  "parent":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Neuer Ordner (Name, Pfad oder ID); 'none' oder 0 = oberste Ebene"},
  "categories":{"type":"array","minItems":1,"items":{"oneOf":[{"type":"string"},{"type":"integer"}]},"description":"Ersetzt die Sichtbarkeits-Kategorien (Namen oder IDs)"},
  "subject":{"type":"string","description":"Betreff"},
  "content":{"type":"string","description":"Inhalt als HTML oder Klartext; die andere Fassung wird abgeleitet"},
  "keywords":{"type":"string","description":"Suchbegriffe"},
  "shortcut":{"type":"string","description":"Kürzel"},
  "auto_text":{"type":"string","description":"Auto-Text"}}}
"""),

        ["delete_textblock"] = Schema("""
{"type":"object","required":["textblock"],"properties":{
  "textblock":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Zu löschender Textbaustein: Name, Pfad oder ID"}}}
"""),

        ["list_signatures"] = Schema("""
{"type":"object","properties":{
  "query":{"type":"string","description":"Optionaler Namensbestandteil"},
  "include_content":{"type":"boolean","description":"Inhalt (HTML, sonst Klartext) mitliefern"}}}
"""),

        ["create_signature"] = Schema("""
{"type":"object","required":["name","content"],"properties":{
  "name":{"type":"string","description":"Name der neuen Signatur"},
  "content":{"type":"string","description":"Inhalt als HTML oder Klartext; die andere Fassung wird abgeleitet"},
  "kinds":{"type":"array","items":{"type":"string","enum":["email","fax","letter","message","call","appointment","task","note","contact","file"]},"description":"Arten, für die die Signatur gilt"},
  "groups":{"type":"array","items":{"type":"object","required":["group"],"properties":{"group":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Gruppe: Name, Pfad oder ID"},"default_for":{"type":"array","items":{"type":"string","enum":["email","fax","letter","message","call","appointment","task","note","contact","file"]},"description":"Arten, für die sie Standard der Gruppe ist"}}},"description":"Gruppenzuordnungen als Objekte {group, default_for}"},
  "create_anyway":{"type":"boolean","description":"Trotz gleichnamiger Signatur anlegen"}}}
"""),

        ["update_signature"] = Schema("""
{"type":"object","required":["signature"],"properties":{
  "signature":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Zu ändernde Signatur: Name oder ID"},
  "name":{"type":"string","description":"Neuer Name"},
  "content":{"type":"string","description":"Inhalt als HTML oder Klartext; die andere Fassung wird abgeleitet"},
  "kinds":{"type":"array","items":{"type":"string","enum":["email","fax","letter","message","call","appointment","task","note","contact","file"]},"description":"Ersetzt: Arten, für die die Signatur gilt"},
  "groups":{"type":"array","items":{"type":"object","required":["group"],"properties":{"group":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Gruppe: Name, Pfad oder ID"},"default_for":{"type":"array","items":{"type":"string","enum":["email","fax","letter","message","call","appointment","task","note","contact","file"]},"description":"Arten, für die sie Standard der Gruppe ist"}}},"description":"Ersetzt: Gruppenzuordnungen als Objekte {group, default_for}"}}}
"""),

        ["delete_signature"] = Schema("""
{"type":"object","required":["signature"],"properties":{
  "signature":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Zu löschende Signatur: Name oder ID"}}}
"""),

        ["list_templates"] = Schema("""
{"type":"object","properties":{
  "group":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Optionale Gruppe (Name, Pfad oder ID)"},
  "kind":{"type":"string","enum":["email","fax","letter","message","call","appointment","task","note","contact","file"],"description":"Optionale einzelne Art"},
  "query":{"type":"string","description":"Optionaler Namensbestandteil"},
  "include_content":{"type":"boolean","description":"first_page, next_page und content (HTML, sonst Klartext) mitliefern"}}}
"""),

        ["create_template"] = Schema("""
{"type":"object","required":["name"],"properties":{
  "name":{"type":"string","description":"Name der neuen Vorlage"},
  "kinds":{"type":"array","items":{"type":"string","enum":["email","fax","letter","message","call","appointment","task","note","contact","file"]},"description":"Arten, für die die Vorlage gilt"},
  "groups":{"type":"array","items":{"type":"object","required":["group"],"properties":{"group":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Gruppe: Name, Pfad oder ID"},"default_for":{"type":"array","items":{"type":"string","enum":["email","fax","letter","message","call","appointment","task","note","contact","file"]},"description":"Arten, für die sie Standard der Gruppe ist"}}},"description":"Gruppenzuordnungen als Objekte {group, default_for}"},
  "font_name":{"type":"string","description":"Schriftart"},
  "font_size":{"type":"integer","description":"Schriftgrößenstufe wie im GREYHOUND-Client, keine Punktgröße (Standard 2 = 10 pt)"},
  "paragraph_size":{"type":"integer","description":"Absatzgröße"},
  "first_page":{"type":"string","description":"Erste Seite als HTML mit der Layout-Regel #document"},
  "next_page":{"type":"string","description":"Folgeseiten als HTML mit der Layout-Regel #document"},
  "content":{"type":"string","description":"Inhalt als HTML oder Klartext; die andere Fassung wird abgeleitet"},
  "create_anyway":{"type":"boolean","description":"Trotz gleichnamiger Vorlage anlegen"}}}
"""),

        ["update_template"] = Schema("""
{"type":"object","required":["template"],"properties":{
  "template":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Zu ändernde Vorlage: Name oder ID"},
  "name":{"type":"string","description":"Neuer Name"},
  "kinds":{"type":"array","items":{"type":"string","enum":["email","fax","letter","message","call","appointment","task","note","contact","file"]},"description":"Ersetzt: Arten, für die die Vorlage gilt"},
  "groups":{"type":"array","items":{"type":"object","required":["group"],"properties":{"group":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Gruppe: Name, Pfad oder ID"},"default_for":{"type":"array","items":{"type":"string","enum":["email","fax","letter","message","call","appointment","task","note","contact","file"]},"description":"Arten, für die sie Standard der Gruppe ist"}}},"description":"Ersetzt: Gruppenzuordnungen als Objekte {group, default_for}"},
  "font_name":{"type":"string","description":"Schriftart"},
  "font_size":{"type":"integer","description":"Schriftgrößenstufe wie im GREYHOUND-Client, keine Punktgröße (Standard 2 = 10 pt)"},
  "paragraph_size":{"type":"integer","description":"Absatzgröße"},
  "first_page":{"type":"string","description":"Erste Seite als HTML mit der Layout-Regel #document"},
  "next_page":{"type":"string","description":"Folgeseiten als HTML mit der Layout-Regel #document"},
  "content":{"type":"string","description":"Inhalt als HTML oder Klartext; die andere Fassung wird abgeleitet"}}}
"""),

        ["delete_template"] = Schema("""
{"type":"object","required":["template"],"properties":{
  "template":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Zu löschende Vorlage: Name oder ID"}}}
"""),
    };
}
