/*
 * Holds the model-facing text and the JSON input schemas for a set of item-classification tools
 * and topic and label catalog tools. The twenty description constants are compile-time strings,
 * and many of them are built by appending shared constants from ClassificationDomainNotes, so none
 * is assembled at run time. The Schemas dictionary maps each snake_case tool name to a parsed JSON
 * Schema object, and it is built once by the static initializer. The class validates no input and
 * calls no service; it only carries the texts and schemas that describe each tool's contract.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Greyhound.Mcp.Tools.Classification;

/// <summary>
/// Static with no mutable state. The const members are inlined into callers at compile time, so
/// reading one does not require the type to be initialized. Schemas is filled by the static
/// initializer, which runs no later than the first access to it and parses all twenty literals in
/// one pass.
/// </summary>
public static class ClassificationToolMetadata
{
    /// <summary>
    /// Text for set_item_state. The schema enum accepts all eight states for any item, so this text
    /// is where the model learns that open, question, done and rejected apply to incoming items and
    /// that new, answer, forward and draft apply to outgoing ones. The text also says a state
    /// exists only for communication kinds, and that the model should report a rejection to the
    /// user instead of retrying. The appended notes must be const strings for this expression to
    /// stay const; a non-const member there would not compile.
    /// </summary>
    public const string SetItemStateDescription = "Setzt den Status eines GREYHOUND-Items.\n\nEingehende Status: open (offen), question (bereits beantwortet), done (erledigt), rejected (abgelehnt).\nAusgehende Status: new (neu), answer (Antwort), forward (weitergeleitet), draft (Entwurf).\n\nHINWEIS: Für den Antwort-Flow (eingehendes Item als beantwortet markieren) besser set_item_question_ex verwenden — setzt gleichzeitig Thema und Kennzeichnung.\n\nNUR FÜR NACHRICHTEN-ITEMS:\nEin Status existiert nur bei Kommunikations-Items (kind: email, fax, letter, message, call), weil er an die Richtung (eingehend/ausgehend) gebunden ist. Bei note, task, appointment, contact und file lehnt GREYHOUND die Statusänderung ab (besonders state='open') — dort stattdessen set_item_done verwenden. Den Fehler NICHT mit demselben Item wiederholen, sondern dem Nutzer melden." + ClassificationDomainNotes.VorgangItemUnterscheidung + ClassificationDomainNotes.VorgangMeintAblauf + ClassificationDomainNotes.CatchupAktualitaet;
    /// <summary>
    /// Text for set_item_user. The user can be given as a display name, a login name or a numeric
    /// ID. The schema's oneOf splits string from integer. A JSON number can only match the integer
    /// branch, so the two branches never overlap. The schema text adds that 'none' or 0 clears the
    /// assignment.
    /// </summary>
    public const string SetItemUserDescription = "Weist ein GREYHOUND-Item einem Benutzer zu.\n\nAkzeptiert den Anzeigenamen ODER den Login-Namen (beide in list_users) oder die numerische ID. Typisch kombiniert mit einer Anmerkung: 'Bitte bis Freitag bearbeiten'." + ClassificationDomainNotes.VorgangItemUnterscheidung + ClassificationDomainNotes.VorgangMeintAblauf + ClassificationDomainNotes.CatchupAktualitaet;
    /// <summary>
    /// Text for set_item_group. The text warns that on outgoing email the group also selects the
    /// sender address, so regrouping an outgoing item changes more than where it is filed.
    /// </summary>
    public const string SetItemGroupDescription = "Ändert die Gruppe eines GREYHOUND-Items.\n\nDie Gruppe bestimmt bei ausgehenden E-Mails auch die Absender-Adresse. Akzeptiert den Gruppennamen (wie in list_groups) oder die numerische ID." + ClassificationDomainNotes.VorgangItemUnterscheidung + ClassificationDomainNotes.VorgangMeintAblauf + ClassificationDomainNotes.CatchupAktualitaet;
    /// <summary>
    /// Text for set_item_topic. It promises the client a specific reply shape on removal: topic=0
    /// or an empty string clears the topic, and the success reply then carries topic_id=null and
    /// topic_name=null. A handler change that returns a different shape would contradict this text.
    /// </summary>
    public const string SetItemTopicDescription = "Setzt das Thema eines GREYHOUND-Items.\n\nAkzeptiert den Themanamen (wie in list_topics) oder die numerische ID. Mit topic=0 oder topic='' wird das Thema entfernt; die Erfolgsantwort enthält dann topic_id=null und topic_name=null." + ClassificationDomainNotes.VorgangItemUnterscheidung + ClassificationDomainNotes.VorgangMeintAblauf + ClassificationDomainNotes.CatchupAktualitaet;
    /// <summary>
    /// Text for set_item_color. This tool only attaches or removes an existing label
    /// (Kennzeichnung) on an item. Labels themselves are created, changed and removed through the
    /// create_color, update_color and delete_color texts further down. As with topics, 0 or an
    /// empty string clears the label.
    /// </summary>
    public const string SetItemColorDescription = "Setzt die Kennzeichnung (Farbe) eines GREYHOUND-Items.\n\nIn der GREYHOUND-Domäne heißen Farben 'Kennzeichnungen'. Akzeptiert den Namen (wie in list_colors) oder die numerische ID. Mit color=0 oder color='' wird die Kennzeichnung entfernt." + ClassificationDomainNotes.VorgangItemUnterscheidung + ClassificationDomainNotes.VorgangMeintAblauf + ClassificationDomainNotes.CatchupAktualitaet;
    /// <summary>
    /// No domain notes are appended here. The matching schema requires both item_id and contact_id
    /// and offers no item_ids, so linking a contact works on exactly one item per call. The sender
    /// and receiver flags are described as meaningful only for letters.
    /// </summary>
    public const string AddItemContactDescription = "Verknüpft einen GREYHOUND-Kontakt mit einem einzelnen Item.\n\ncontact_id ist die ID des Kontakts; item_id die ID des Items. kind ist der optionale GREYHOUND-Klassifizierungstyp. set_document_sender und set_document_receiver sind nur für Briefe relevant und markieren den Kontakt als Absender bzw. Empfänger. remark ist optional.";
    /// <summary>
    /// The text stresses that only the link is removed and the contact record stays. The matching
    /// schema, like the one for adding a contact, requires item_id and contact_id and has no bulk
    /// form.
    /// </summary>
    public const string DeleteItemContactDescription = "Entfernt die Verknüpfung eines GREYHOUND-Kontakts mit einem Item. Der Kontakt selbst wird nicht gelöscht.\n\ncontact_id ist die ID des Kontakts; item_id die ID des Items. remark ist optional.";
    /// <summary>
    /// Text for set_item_done. The done flag is set without touching the state, so an incoming item
    /// can be done while its state stays open. The schema gives value a default of true, but in
    /// JSON Schema a default is only an annotation and validation does not fill it in.
    /// </summary>
    public const string SetItemDoneDescription = "Markiert ein GREYHOUND-Item als erledigt oder widerruft das.\n\nSetzt den 'Done'-Flag ohne den Status zu ändern. Für vollständige Statusänderung besser set_item_state verwenden." + ClassificationDomainNotes.VorgangItemUnterscheidung + ClassificationDomainNotes.VorgangMeintAblauf + ClassificationDomainNotes.CatchupAktualitaet;
    /// <summary>
    /// Text for set_item_waiting. It has the same communication-only rule as set_item_state and
    /// set_item_spam: for note, task, appointment, contact and file items the call is refused, and
    /// the model is told to report the refusal instead of repeating it on the same item.
    /// </summary>
    public const string SetItemWaitingDescription = "Setzt oder entfernt den Wartend-Flag eines GREYHOUND-Items.\n\nNUR FÜR NACHRICHTEN-ITEMS:\nDer Wartend-Flag existiert nur bei Kommunikations-Items (kind: email, fax, letter, message, call). Bei note, task, appointment, contact und file lehnt GREYHOUND den Aufruf ab. Den Fehler NICHT mit demselben Item wiederholen, sondern dem Nutzer melden." + ClassificationDomainNotes.VorgangItemUnterscheidung + ClassificationDomainNotes.VorgangMeintAblauf + ClassificationDomainNotes.CatchupAktualitaet;
    /// <summary>
    /// Text for set_item_trash. It fixes the wording rule: 'Löschen' (delete) always means this
    /// reversible trash flag, and value=False restores the item. Permanent deletion is named as a
    /// separate tool, delete_item_permanent, which has no entry in Schemas here.
    /// </summary>
    public const string SetItemTrashDescription = "Legt ein GREYHOUND-Item in den Papierkorb (value=True) oder stellt es wieder her (value=False).\n\nWICHTIG — Sprachgebrauch in GREYHOUND:\n'Löschen' bedeutet immer dieses Tool: das deleted-Flag setzen, reversibel, Papierkorb. Wiederherstellung jederzeit möglich.\n\nNUR bei expliziter Anfrage nach 'endgültigem Löschen' oder 'permanent löschen' das separate Tool delete_item_permanent verwenden — das ist IRREVERSIBEL." + ClassificationDomainNotes.VorgangItemUnterscheidung + ClassificationDomainNotes.VorgangMeintAblauf + ClassificationDomainNotes.CatchupAktualitaet;
    /// <summary>
    /// Text for set_item_escalated. Unlike waiting and spam, this text sets no restriction to
    /// communication kinds. Escalated items are described as showing up in escalation filters.
    /// </summary>
    public const string SetItemEscalatedDescription = "Setzt oder entfernt das Eskaliert-Flag eines GREYHOUND-Items.\n\nEskalierte Items erscheinen in Eskalations-Filtern und signalisieren erhöhte Dringlichkeit — typisch bei SLA-Verletzungen oder kritischen Kundenanliegen." + ClassificationDomainNotes.VorgangItemUnterscheidung + ClassificationDomainNotes.VorgangMeintAblauf + ClassificationDomainNotes.CatchupAktualitaet;
    /// <summary>
    /// Text for set_item_spam. The text says spam items are filtered out of the normal view and
    /// that only communication kinds can be marked, with the same do-not-retry instruction as the
    /// other message-only setters.
    /// </summary>
    public const string SetItemSpamDescription = "Markiert ein GREYHOUND-Item als Spam oder hebt die Markierung auf.\n\nSpam-Items werden aus der normalen Ansicht gefiltert. Verwenden wenn eine eingehende Nachricht als unerwünschte Werbung oder Massenmailversand erkannt wurde.\n\nNUR FÜR NACHRICHTEN-ITEMS:\nEine Spam-Markierung gibt es nur bei Kommunikations-Items (kind: email, fax, letter, message, call). Bei note, task, appointment, contact und file lehnt GREYHOUND den Aufruf ab. Den Fehler NICHT mit demselben Item wiederholen, sondern dem Nutzer melden." + ClassificationDomainNotes.VorgangItemUnterscheidung + ClassificationDomainNotes.VorgangMeintAblauf + ClassificationDomainNotes.CatchupAktualitaet;
    /// <summary>
    /// Text for set_item_read. Only CatchupAktualitaet is appended here, not the two other notes.
    /// The read state is per user, so the call affects only the logged-in user. It needs no lock,
    /// supports bulk through item_ids, and is explicitly kept apart from the live 'reading now'
    /// presence marker.
    /// </summary>
    public const string SetItemReadDescription = "Setzt den dauerhaften Gelesen-Status eines oder mehrerer GREYHOUND-Items fuer den AKTUELLEN Benutzer. Der Lesestatus ist benutzerbezogen - dieser Aufruf betrifft NUR den eingeloggten Benutzer, nicht andere. value=true (gelesen) / false (ungelesen). Mehrere Items auf einmal via item_ids (Bulk). Kein Lock noetig. (Die gelbe Echtzeit-Praesenz 'liest gerade' ist etwas anderes und wird hier bewusst nicht gesetzt.)" + ClassificationDomainNotes.CatchupAktualitaet;
    /// <summary>
    /// No domain notes are appended. The schema types number only as a string, so any string,
    /// including an empty one, passes schema validation. The text says the server checks the format
    /// (letter, ten characters A–Z/0–9, checksum) and the checksum. With all_items_in_thread=true,
    /// each given item's whole former thread moves along with it. Setting the number needs a lock:
    /// a single lock for one item, a bulk lock for several.
    /// </summary>
    public const string SetItemTaskNumberDescription = "Setzt die Vorgangsnummer (thread number) eines oder mehrerer Items.\n\nVerschiebt die angegebenen Elemente in den Vorgang mit dieser Nummer. number muss eine GÜLTIGE, vollständige GREYHOUND-Vorgangsnummer sein: <Buchstabe>-<10 Zeichen A-Z/0-9>-<Prüfsumme>. Der Server validiert Format UND Prüfsumme; frei erfundene Nummern werden abgelehnt. Praktisch verwendet man meist die Nummer eines bestehenden Vorgangs, um Elemente zusammenzuführen.\n\nall_items_in_thread=false: Nur die angegebenen Elemente werden verschoben.\nall_items_in_thread=true: Der komplette bisherige Vorgang jedes angegebenen Elements wird mitverschoben (allItemsInTask).\n\nWie andere Setter benötigt das Tool einen Lock: bei einem Item einzeln, bei mehreren Items als Bulk-Lock. Die Rückgabe enthält ok, item_ids, number und all_items_in_thread.";
    /// <summary>
    /// Colors are stored as BGR, B&lt;&lt;16 | G&lt;&lt;8 | R. For example, #FF8000 has R=255,
    /// G=128, B=0, which gives 0 | 32768 | 255 = 33023. The schema leaves color untyped, so both
    /// strings and integers pass it. If no categories are given, the category 'Alle Mitarbeiter' is
    /// looked up, and if it is missing the tool returns need_categories instead of creating
    /// anything. A name that already exists returns duplicate unless create_anyway=true.
    /// </summary>
    public const string CreateColorDescription = "Legt eine neue Kennzeichnung (Color-Label) an.\n\ncolor ist Pflicht und akzeptiert Hex (#RRGGBB, RRGGBB oder #RGB), r,g,b bzw. rgb(r,g,b), gebräuchliche Farbnamen (z.B. rot, gruen, blau, orange) oder einen rohen Delphi-BGR-Integer. GREYHOUND speichert Farbwerte als BGR: B<<16 | G<<8 | R.\n\nSichtbarkeit: Kennzeichnungen werden systemweit angelegt und über Sichtbarkeits-Kategorien (categories) gesteuert. Ohne CategoryRef sieht niemand die Kennzeichnung. categories akzeptiert Namen oder IDs. Ohne categories sucht das Tool die Kategorie 'Alle Mitarbeiter'; fehlt sie, wird NICHT angelegt, sondern status='need_categories' mit available_categories zurückgegeben. Dann beim Nutzer nachfragen und mit categories=[...] erneut aufrufen.\n\nDuplikate: Existiert der Name bereits, liefert das Tool status='duplicate' mit den bestehenden IDs und Farben und legt nichts an. Mit create_anyway=true kann das Anlegen ausdrücklich erzwungen werden. Nach erfolgreichem Anlegen wird der Farbkatalog aktualisiert; die Rückgabe enthält status='created', id, name, color, code und category_refs. Das Anlegen benötigt keinen Lock.";
    /// <summary>
    /// Text for create_topic. Duplicates are judged by name plus parent level, so the same name
    /// under two different parents is allowed. The parent can be a name, a full path or an ID. The
    /// category fallback, the need_categories reply and the create_anyway override work as for
    /// labels, and the reply adds path and parent_ref.
    /// </summary>
    public const string CreateTopicDescription = "Legt ein neues Thema (Topic) an.\n\nThemen sind hierarchisch: parent (Name, vollständiger Pfad oder ID eines bestehenden Themas) macht das neue Thema zum Unterthema. Gleiche Themennamen auf unterschiedlichen Ebenen sind erlaubt.\n\nSichtbarkeit: Themen werden systemweit angelegt und über Sichtbarkeits-Kategorien (categories) gesteuert. Ohne CategoryRef sieht niemand das Thema. categories akzeptiert Namen oder IDs. Ohne categories sucht das Tool die Kategorie 'Alle Mitarbeiter'; fehlt sie, wird NICHT angelegt, sondern status='need_categories' mit available_categories zurückgegeben. Dann beim Nutzer nachfragen und mit categories=[...] erneut aufrufen.\n\nDuplikate: Existiert Name plus Elternebene bereits, liefert das Tool status='duplicate' mit den bestehenden IDs und Pfaden und legt nichts an. Mit create_anyway=true kann das Anlegen ausdrücklich erzwungen werden. Nach erfolgreichem Anlegen wird der Themenkatalog aktualisiert; die Rückgabe enthält status='created', id, name, path, parent_ref und category_refs. Das Anlegen benötigt keinen Lock.";
    /// <summary>
    /// Only the fields passed are changed, but categories replaces the whole set. This is why the
    /// schema sets minItems 1 here, while create_topic has none. Parent 'none' or 0 moves the topic
    /// to the top level, and a move under the topic itself or one of its descendants is refused.
    /// The order is lock, read, apply, save and then always unlock. A re-read afterwards reports
    /// update_not_applied with fields_not_applied if a change did not take effect.
    /// </summary>
    public const string UpdateTopicDescription = "Ändert ein bestehendes Thema (Topic): Name, übergeordnetes Thema, Sichtbarkeits-Kategorien und/oder Beschreibung.\n\ntopic ist Pflicht (Name, vollständiger Pfad oder ID; bei mehrdeutigen Namen Pfad oder ID angeben). Nur übergebene Felder werden geändert, alles andere bleibt. parent verschiebt das Thema (Name, Pfad oder ID); parent='none' (oder 0) macht es zu einem Thema der obersten Ebene. Ein Thema kann nicht unter sich selbst oder eines seiner Unterthemen verschoben werden. categories ERSETZT die Sichtbarkeits-Kategorien vollständig (Namen oder IDs, nicht leer).\n\nExistiert der neue Name auf der Zielebene bereits, kommt der Fehler 'duplicate' mit den bestehenden Einträgen.\n\nAblauf: Thema sperren, aktuellen Stand lesen, Änderungen übernehmen, speichern und IMMER wieder entsperren (auch bei Fehlern). Danach wird nachgelesen: Ist eine Änderung nicht angekommen, kommt der Fehler 'update_not_applied' mit fields_not_applied statt ok. Die Rückgabe enthält status='updated', id, name, path, parent_ref, category_refs und updated_fields; der Themenkatalog wird aktualisiert.";
    /// <summary>
    /// Deletion is permanent, and the text asks for an explicit user confirmation first. The schema
    /// only requires topic and cannot enforce that confirmation. A topic with subtopics is refused
    /// with has_subtopics, and the model is told to delete or move those first. After the unlock, a
    /// check returns delete_not_performed if the topic still exists.
    /// </summary>
    public const string DeleteTopicDescription = "Löscht ein Thema (Topic) endgültig.\n\nVor dem Aufruf Name/Pfad und ID anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. topic ist Pflicht (Name, vollständiger Pfad oder ID).\n\nHat das Thema Unterthemen, wird NICHT gelöscht, sondern der Fehler 'has_subtopics' mit der Liste der Unterthemen geliefert — erst diese löschen oder mit update_topic verschieben.\n\nAblauf: sperren, löschen, entsperren. Danach wird geprüft, ob das Thema wirklich weg ist; existiert es weiter, kommt der Fehler 'delete_not_performed' statt ok. Die Rückgabe enthält status='deleted', id, name und path; der Themenkatalog wird aktualisiert.";
    /// <summary>
    /// Here color names the label to change, and the new value goes in new_color. Both fields
    /// accept a string, and new_color, like create_color's color, is untyped so integers also pass.
    /// A rename to a name that another label already uses fails with duplicate. The lock, read,
    /// save and always-unlock sequence and the re-read check for update_not_applied match
    /// update_topic.
    /// </summary>
    public const string UpdateColorDescription = "Ändert eine bestehende Kennzeichnung (Color-Label): Name, Farbe, Sichtbarkeits-Kategorien und/oder Beschreibung.\n\ncolor ist Pflicht und bezeichnet die ZU ÄNDERNDE Kennzeichnung (Name oder ID, siehe list_colors). Die neue Farbe kommt in new_color (Hex #RRGGBB/#RGB, r,g,b bzw. rgb(r,g,b), Farbname wie rot/gruen/blau/orange oder BGR-Integer). Nur übergebene Felder werden geändert. categories ERSETZT die Sichtbarkeits-Kategorien vollständig (Namen oder IDs, nicht leer).\n\nExistiert der neue Name bereits bei einer anderen Kennzeichnung, kommt der Fehler 'duplicate'.\n\nAblauf: Kennzeichnung sperren, aktuellen Stand lesen, Änderungen übernehmen, speichern und IMMER wieder entsperren (auch bei Fehlern). Danach wird nachgelesen: Ist eine Änderung nicht angekommen, kommt der Fehler 'update_not_applied' mit fields_not_applied statt ok. Die Rückgabe enthält status='updated', id, name, color, code, category_refs und updated_fields; der Farbkatalog wird aktualisiert.";
    /// <summary>
    /// Text for delete_color. Unlike topic deletion, this text has no child check. The rest matches
    /// delete_topic: confirmation first, then lock, delete and unlock, and a delete_not_performed
    /// error if the label is still there afterwards.
    /// </summary>
    public const string DeleteColorDescription = "Löscht eine Kennzeichnung (Color-Label) endgültig.\n\nVor dem Aufruf Name und ID anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. color ist Pflicht (Name oder ID).\n\nAblauf: sperren, löschen, entsperren. Danach wird geprüft, ob die Kennzeichnung wirklich weg ist; existiert sie weiter, kommt der Fehler 'delete_not_performed' statt ok. Die Rückgabe enthält status='deleted', id, name und color; der Farbkatalog wird aktualisiert.";

    /// <summary>
    /// Keys are compared with StringComparer.Ordinal, so lookups are case-sensitive. The
    /// index-initializer form uses the indexer, so a repeated key silently overwrites the earlier
    /// entry instead of throwing. Clone detaches each root element from its JsonDocument, so the
    /// parsed documents need not be kept. Parse uses default options, so literals must be strict
    /// JSON with no comments or trailing commas. A malformed literal throws JsonException while the
    /// type initializes. None of the bulk setters lists item_id or item_ids as required.
    /// </summary>
    public static IReadOnlyDictionary<string, JsonElement> Schemas { get; } = new Dictionary<string, JsonElement>(StringComparer.Ordinal)
    {
        ["set_item_state"] = JsonDocument.Parse("{\"type\":\"object\",\"required\":[\"state\"],\"properties\":{\"item_id\":{\"type\":\"integer\",\"description\":\"Einzelnes Item (alternativ item_ids).\"},\"item_ids\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"},\"description\":\"Mehrere Items auf einmal (Bulk).\"},\"state\":{\"type\":\"string\",\"enum\":[\"open\",\"new\",\"question\",\"answer\",\"done\",\"forward\",\"draft\",\"rejected\"],\"description\":\"Neuer Status\"},\"remark\":{\"type\":\"string\",\"description\":\"Optionaler Audit-Kommentar (wird im Protokoll vermerkt)\"}}}").RootElement.Clone(),
        ["set_item_user"] = JsonDocument.Parse("{\"type\":\"object\",\"required\":[\"user\"],\"properties\":{\"item_id\":{\"type\":\"integer\",\"description\":\"Einzelnes Item (alternativ item_ids).\"},\"item_ids\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"},\"description\":\"Mehrere Items auf einmal (Bulk).\"},\"user\":{\"oneOf\":[{\"type\":\"string\",\"description\":\"Benutzername\"},{\"type\":\"integer\",\"description\":\"Benutzer-ID\"}],\"description\":\"Benutzer (Name oder ID). 'none'/0 → Benutzer ENTFERNEN ('nicht zugewiesen').\"},\"remark\":{\"type\":\"string\",\"description\":\"Optionaler Kommentar\"}}}").RootElement.Clone(),
        ["set_item_group"] = JsonDocument.Parse("{\"type\":\"object\",\"required\":[\"group\"],\"properties\":{\"item_id\":{\"type\":\"integer\",\"description\":\"Einzelnes Item (alternativ item_ids).\"},\"item_ids\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"},\"description\":\"Mehrere Items auf einmal (Bulk).\"},\"group\":{\"oneOf\":[{\"type\":\"string\",\"description\":\"Gruppenname\"},{\"type\":\"integer\",\"description\":\"Gruppen-ID\"}],\"description\":\"Gruppe (Name oder ID)\"},\"remark\":{\"type\":\"string\",\"description\":\"Optionaler Kommentar\"}}}").RootElement.Clone(),
        ["set_item_topic"] = JsonDocument.Parse("{\"type\":\"object\",\"required\":[\"topic\"],\"properties\":{\"item_id\":{\"type\":\"integer\",\"description\":\"Einzelnes Item (alternativ item_ids).\"},\"item_ids\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"},\"description\":\"Mehrere Items auf einmal (Bulk).\"},\"topic\":{\"oneOf\":[{\"type\":\"string\",\"description\":\"Themaname\"},{\"type\":\"integer\",\"description\":\"Thema-ID\"}],\"description\":\"Thema (Name oder ID)\"},\"remark\":{\"type\":\"string\",\"description\":\"Optionaler Kommentar\"}}}").RootElement.Clone(),
        ["set_item_color"] = JsonDocument.Parse("{\"type\":\"object\",\"required\":[\"color\"],\"properties\":{\"item_id\":{\"type\":\"integer\",\"description\":\"Einzelnes Item (alternativ item_ids).\"},\"item_ids\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"},\"description\":\"Mehrere Items auf einmal (Bulk).\"},\"color\":{\"oneOf\":[{\"type\":\"string\",\"description\":\"Kennzeichnungsname\"},{\"type\":\"integer\",\"description\":\"Kennzeichnungs-ID\"}],\"description\":\"Kennzeichnung (Name oder ID)\"},\"remark\":{\"type\":\"string\",\"description\":\"Optionaler Kommentar\"}}}").RootElement.Clone(),
        ["add_item_contact"] = JsonDocument.Parse("{\"type\":\"object\",\"required\":[\"item_id\",\"contact_id\"],\"properties\":{\"item_id\":{\"type\":\"integer\",\"description\":\"ID des Items\"},\"contact_id\":{\"type\":\"integer\",\"description\":\"Kontakt-ID (RPC-Feld id)\"},\"kind\":{\"type\":\"integer\",\"description\":\"Optionaler GREYHOUND-Klassifizierungstyp\"},\"set_document_sender\":{\"type\":\"boolean\",\"description\":\"Kontakt bei Briefen als Absender setzen\"},\"set_document_receiver\":{\"type\":\"boolean\",\"description\":\"Kontakt bei Briefen als Empfänger setzen\"},\"remark\":{\"type\":\"string\",\"description\":\"Optionaler Kommentar\"}}}").RootElement.Clone(),
        ["delete_item_contact"] = JsonDocument.Parse("{\"type\":\"object\",\"required\":[\"item_id\",\"contact_id\"],\"properties\":{\"item_id\":{\"type\":\"integer\",\"description\":\"ID des Items\"},\"contact_id\":{\"type\":\"integer\",\"description\":\"Kontakt-ID (RPC-Feld id)\"},\"remark\":{\"type\":\"string\",\"description\":\"Optionaler Kommentar\"}}}").RootElement.Clone(),
        ["set_item_done"] = JsonDocument.Parse("{\"type\":\"object\",\"properties\":{\"item_id\":{\"type\":\"integer\",\"description\":\"Einzelnes Item (alternativ item_ids).\"},\"item_ids\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"},\"description\":\"Mehrere Items auf einmal (Bulk).\"},\"value\":{\"type\":\"boolean\",\"default\":true,\"description\":\"true = erledigt, false = nicht erledigt\"},\"remark\":{\"type\":\"string\",\"description\":\"Optionaler Kommentar\"}}}").RootElement.Clone(),
        ["set_item_waiting"] = JsonDocument.Parse("{\"type\":\"object\",\"properties\":{\"item_id\":{\"type\":\"integer\",\"description\":\"Einzelnes Item (alternativ item_ids).\"},\"item_ids\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"},\"description\":\"Mehrere Items auf einmal (Bulk).\"},\"value\":{\"type\":\"boolean\",\"default\":true,\"description\":\"true = wartend, false = nicht wartend\"},\"remark\":{\"type\":\"string\",\"description\":\"Optionaler Kommentar\"}}}").RootElement.Clone(),
        ["set_item_trash"] = JsonDocument.Parse("{\"type\":\"object\",\"properties\":{\"item_id\":{\"type\":\"integer\",\"description\":\"Einzelnes Item (alternativ item_ids).\"},\"item_ids\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"},\"description\":\"Mehrere Items auf einmal (Bulk).\"},\"value\":{\"type\":\"boolean\",\"default\":true,\"description\":\"true = in Papierkorb, false = wiederherstellen\"},\"remark\":{\"type\":\"string\",\"description\":\"Optionaler Kommentar\"}}}").RootElement.Clone(),
        ["set_item_escalated"] = JsonDocument.Parse("{\"type\":\"object\",\"properties\":{\"item_id\":{\"type\":\"integer\",\"description\":\"Einzelnes Item (alternativ item_ids).\"},\"item_ids\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"},\"description\":\"Mehrere Items auf einmal (Bulk).\"},\"value\":{\"type\":\"boolean\",\"default\":true,\"description\":\"true = eskaliert setzen, false = aufheben\"},\"remark\":{\"type\":\"string\",\"description\":\"Optionaler Kommentar\"}}}").RootElement.Clone(),
        ["set_item_spam"] = JsonDocument.Parse("{\"type\":\"object\",\"properties\":{\"item_id\":{\"type\":\"integer\",\"description\":\"Einzelnes Item (alternativ item_ids).\"},\"item_ids\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"},\"description\":\"Mehrere Items auf einmal (Bulk).\"},\"value\":{\"type\":\"boolean\",\"default\":true,\"description\":\"true = als Spam markieren, false = aufheben\"},\"remark\":{\"type\":\"string\",\"description\":\"Optionaler Kommentar\"}}}").RootElement.Clone(),
        ["set_item_read"] = JsonDocument.Parse("{\"type\":\"object\",\"properties\":{\"item_id\":{\"type\":\"integer\",\"description\":\"Einzelnes Item (alternativ item_ids).\"},\"item_ids\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"},\"description\":\"Mehrere Items auf einmal (Bulk).\"},\"value\":{\"type\":\"boolean\",\"default\":true,\"description\":\"true = gelesen, false = ungelesen\"},\"remark\":{\"type\":\"string\",\"description\":\"Optionaler Kommentar\"}}}").RootElement.Clone(),
        ["set_item_task_number"] = JsonDocument.Parse("{\"type\":\"object\",\"required\":[\"number\"],\"properties\":{\"item_id\":{\"type\":\"integer\"},\"item_ids\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"}},\"number\":{\"type\":\"string\",\"description\":\"Gültige vollständige Vorgangsnummer\"},\"all_items_in_thread\":{\"type\":\"boolean\",\"default\":false},\"remark\":{\"type\":\"string\"}}}").RootElement.Clone(),
        ["create_color"] = JsonDocument.Parse("{\"type\":\"object\",\"required\":[\"name\",\"color\"],\"properties\":{\"name\":{\"type\":\"string\"},\"color\":{\"description\":\"#RRGGBB, r,g,b, Farbname oder BGR-Integer\"},\"categories\":{\"type\":\"array\",\"items\":{\"oneOf\":[{\"type\":\"string\"},{\"type\":\"integer\"}]}},\"description\":{\"type\":\"string\"},\"create_anyway\":{\"type\":\"boolean\"}}}").RootElement.Clone(),
        ["update_topic"] = JsonDocument.Parse("{\"type\":\"object\",\"required\":[\"topic\"],\"properties\":{\"topic\":{\"oneOf\":[{\"type\":\"string\"},{\"type\":\"integer\"}],\"description\":\"Zu änderndes Thema: Name, Pfad oder ID\"},\"name\":{\"type\":\"string\",\"description\":\"Neuer Name\"},\"parent\":{\"oneOf\":[{\"type\":\"string\"},{\"type\":\"integer\"}],\"description\":\"Neues übergeordnetes Thema (Name, Pfad oder ID); 'none' oder 0 = oberste Ebene\"},\"categories\":{\"type\":\"array\",\"minItems\":1,\"items\":{\"oneOf\":[{\"type\":\"string\"},{\"type\":\"integer\"}]},\"description\":\"Ersetzt die Sichtbarkeits-Kategorien (Namen oder IDs)\"},\"description\":{\"type\":\"string\",\"description\":\"Neue Beschreibung\"}}}").RootElement.Clone(),
        ["delete_topic"] = JsonDocument.Parse("{\"type\":\"object\",\"required\":[\"topic\"],\"properties\":{\"topic\":{\"oneOf\":[{\"type\":\"string\"},{\"type\":\"integer\"}],\"description\":\"Zu löschendes Thema: Name, Pfad oder ID\"}}}").RootElement.Clone(),
        ["update_color"] = JsonDocument.Parse("{\"type\":\"object\",\"required\":[\"color\"],\"properties\":{\"color\":{\"oneOf\":[{\"type\":\"string\"},{\"type\":\"integer\"}],\"description\":\"Zu ändernde Kennzeichnung: Name oder ID\"},\"name\":{\"type\":\"string\",\"description\":\"Neuer Name\"},\"new_color\":{\"description\":\"Neue Farbe: #RRGGBB, r,g,b, Farbname oder BGR-Integer\"},\"categories\":{\"type\":\"array\",\"minItems\":1,\"items\":{\"oneOf\":[{\"type\":\"string\"},{\"type\":\"integer\"}]},\"description\":\"Ersetzt die Sichtbarkeits-Kategorien (Namen oder IDs)\"},\"description\":{\"type\":\"string\",\"description\":\"Neue Beschreibung\"}}}").RootElement.Clone(),
        ["delete_color"] = JsonDocument.Parse("{\"type\":\"object\",\"required\":[\"color\"],\"properties\":{\"color\":{\"oneOf\":[{\"type\":\"string\"},{\"type\":\"integer\"}],\"description\":\"Zu löschende Kennzeichnung: Name oder ID\"}}}").RootElement.Clone(),
        ["create_topic"] = JsonDocument.Parse("{\"type\":\"object\",\"required\":[\"name\"],\"properties\":{\"name\":{\"type\":\"string\"},\"parent\":{\"oneOf\":[{\"type\":\"string\"},{\"type\":\"integer\"}]},\"categories\":{\"type\":\"array\",\"items\":{\"oneOf\":[{\"type\":\"string\"},{\"type\":\"integer\"}]}},\"description\":{\"type\":\"string\"},\"create_anyway\":{\"type\":\"boolean\"}}}").RootElement.Clone(),
    };
}
