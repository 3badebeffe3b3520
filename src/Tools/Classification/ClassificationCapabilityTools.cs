/*
 * Publishes item-level edits and topic and color catalog maintenance as Model Context Protocol
 * tools. Each method is a thin adapter that forwards its arguments to one of three injected
 * services and returns that service's result unchanged. Setters that can work on several items
 * accept either a single item_id or an item_ids array, and both pass through ItemIds, so each such
 * service call gets one long[] however the client addressed the items. The contact-link tools take
 * exactly one item. Users, groups, topics and colors arrive as raw JsonElement values, so a name
 * and a numeric id can both be sent in the same argument without conversion here. The Description
 * strings carry the usage rules shown to the calling model, and the methods themselves check none
 * of their inputs.
 */
using System.Linq;
using System.ComponentModel;
using System.Text.Json;
using Greyhound.Mcp.Services;
using ModelContextProtocol.Server;

namespace Greyhound.Mcp.Tools.Classification;

/// <summary>
/// McpServerToolType marks the class for tool discovery by the ModelContextProtocol server library.
/// Each method carrying McpServerTool is exposed under its Name, and its Description text is what
/// clients see. The C# parameter names, snake_case spelling included, become the argument names
/// callers must send, and parameters with default values become optional arguments.
/// </summary>
[McpServerToolType]
public sealed class ClassificationCapabilityTools
{
    /// <summary>
    /// Serves every item-level tool except set_item_task_number: state, user, group, topic, color,
    /// the boolean flag setters, read status and the two contact-link tools.
    /// </summary>
    private readonly ItemClassificationService itemClassificationService;
    /// <summary>
    /// Called only from SetItemTaskNumber; no other method in this class touches it.
    /// </summary>
    private readonly ItemNumberService itemNumberService;
    /// <summary>
    /// Serves the six catalog tools that create, update or delete topics and colors; none of the
    /// item-level tools use it.
    /// </summary>
    private readonly AssignmentService assignmentService;

    /// <summary>
    /// All three dependencies arrive through the constructor and are stored once. Because the
    /// fields are readonly and no other fields exist, an instance keeps the same services for its
    /// lifetime and carries no per-call state between tool invocations.
    /// </summary>
    public ClassificationCapabilityTools(ItemClassificationService service, ItemNumberService numberService, AssignmentService assignmentService)
    {
        // The constructor parameters service and numberService are stored under different field
        // names, so the parameter order (classification, number, assignment) is what binds each
        // argument to its field.
        itemClassificationService = service;
        itemNumberService = numberService;
        // The this qualifier is required because the parameter has the same name as the field;
        // without it the statement would assign the parameter to itself and leave the field null.
        this.assignmentService = assignmentService;
    }

    /// <summary>
    /// The state string is passed through untouched. The values listed in the description, four for
    /// incoming and four for outgoing items, are not enforced by this method, so a misspelled state
    /// reaches SetItemStateAsync as is.
    /// </summary>
    [McpServerTool(Name = "set_item_state")]
    [Description(
        "Setzt den Status eines GREYHOUND-Items.\n\n" +
        "Eingehende Status: open (offen), question (bereits beantwortet), done (erledigt), rejected (abgelehnt).\n" +
        "Ausgehende Status: new (neu), answer (Antwort), forward (weitergeleitet), draft (Entwurf).\n\n" +
        "HINWEIS: Für den Antwort-Flow (eingehendes Item als beantwortet markieren) besser set_item_question_ex verwenden — setzt gleichzeitig Thema und Kennzeichnung.\n\n" +
        "NUR FÜR NACHRICHTEN-ITEMS:\nEin Status existiert nur bei Kommunikations-Items (kind: email, fax, letter, message, call), weil er an die Richtung (eingehend/ausgehend) gebunden ist. Bei note, task, appointment, contact und file lehnt GREYHOUND die Statusänderung ab (besonders state='open') — dort stattdessen set_item_done verwenden. Den Fehler NICHT mit demselben Item wiederholen, sondern dem Nutzer melden.\n\n" +
        "BEGRIFFE (Item vs. Vorgang):\n" +
        "Ein VORGANG (thread_number, z.B. 'T-2DA8A96DB4-86') ist eine Sammelmappe und BÜNDELT mehrere Einzel-ITEMS (E-Mails, Notizen, Aufgaben …) mit derselben Vorgangsnummer. Ein Vorgang ist KEIN bearbeitbares Objekt: Status, Erledigt, Bearbeiter, Kennzeichnung, Thema, Gruppe etc. existieren NUR pro Item, nie für den ganzen Vorgang. 'Vorgang erledigen' o.Ä. ist umgangssprachlich — technisch werden immer einzelne Items bearbeitet.\n\n" +
        "WENN DER NUTZER EINEN VORGANG MEINT ('Vorgang X erledigen/zuweisen/…'):\n" +
        "Ein Vorgang kann MEHRERE offene Items enthalten — das ist by Design (z.B. ein Kunde stellt in einer Antwort zwei verschiedene Fragen). Vorgehen:\n" +
        "1. Zuerst die offenen Items des Vorgangs ansehen (get_thread / list_items per search=<Vorgangsnummer>, search_in=['number']).\n" +
        "2. Genau EIN offenes Item → dieses bearbeiten.\n" +
        "3. MEHRERE offene Items → inhaltlich bewerten: Betreffen sie dasselbe Anliegen (z.B. zweimal dieselbe Nachfrage), alle bearbeiten. Betreffen sie UNTERSCHIEDLICHE Anliegen, nur das/die eindeutig gemeinte(n) bearbeiten und für die übrigen RÜCKFRAGEN. Im Zweifel (unsicher über die Ähnlichkeit) rückfragen statt blind alle zu bearbeiten.\n" +
        "4. AUSGABE: Item-genau berichten — welche Items bearbeitet wurden (und welche bewusst offen blieben). NICHT 'Vorgang X ist erledigt' formulieren, sondern z.B. 'Das offene Item im Vorgang X ist als erledigt markiert' bzw. die konkrete Zahl.\n\n" +
        "AKTUALITÄT BEI MASSENAKTIONEN (Live-System!):\nGREYHOUND-Listen sind Momentaufnahmen — der Bestand ändert sich laufend (neue Mails, zwischenzeitlich bearbeitet, Kennzeichnung entfernt, gelöscht). Wird eine mutierende Aktion auf eine Menge aus einer frueheren Auflistung angewendet (z.B. 'erledige alle ohne Handlungsbedarf'), NICHT die zuvor gezeigten IDs wiederverwenden. Stattdessen den Filter unmittelbar vor der Aktion mit list_items neu auswerten (include_body_snippet=false — billig, nur Metadaten) und die Bulk-Aktion (item_ids) auf die FRISCHEN Treffer anwenden. So fallen zwischenzeitlich geaenderte Items automatisch heraus. Bei deutlicher Abweichung zur vorher gezeigten Liste oder bei irreversiblen Aktionen (delete_item_permanent) vorher kurz rueckfragen; uebersprungene Items (gesperrt/geloescht) im Ergebnis benennen."
    )]
    [ToolPolicy]
    public async Task<object> SetItemState(string state, long? item_id = null, long[]? item_ids = null, string? remark = null)
    {
        // The argument order differs from the tool signature: the normalized id array goes first,
        // then state, then remark. remark is forwarded as given and is null when the client omits
        // it.
        return await itemClassificationService.SetItemStateAsync(ItemIds(item_id, item_ids), state, remark);
    }

    /// <summary>
    /// user is a JsonElement, so a display name, a login name or a numeric id can all arrive in the
    /// same argument. This wrapper does not look at which JSON kind came in and leaves resolving it
    /// to SetItemUserAsync. Each bulk setter's description repeats the same thread-versus-item and
    /// snapshot blocks word for word, so a wording change has to be made in every copy.
    /// </summary>
    [McpServerTool(Name = "set_item_user")]
    [Description(
        "Weist ein GREYHOUND-Item einem Benutzer zu.\n\n" +
        "Akzeptiert den Anzeigenamen ODER den Login-Namen (beide in list_users) oder die numerische ID. Typisch kombiniert mit einer Anmerkung: 'Bitte bis Freitag bearbeiten'.\n\n" +
        "BEGRIFFE (Item vs. Vorgang):\n" +
        "Ein VORGANG (thread_number, z.B. 'T-2DA8A96DB4-86') ist eine Sammelmappe und BÜNDELT mehrere Einzel-ITEMS (E-Mails, Notizen, Aufgaben …) mit derselben Vorgangsnummer. Ein Vorgang ist KEIN bearbeitbares Objekt: Status, Erledigt, Bearbeiter, Kennzeichnung, Thema, Gruppe etc. existieren NUR pro Item, nie für den ganzen Vorgang. 'Vorgang erledigen' o.Ä. ist umgangssprachlich — technisch werden immer einzelne Items bearbeitet.\n\n" +
        "WENN DER NUTZER EINEN VORGANG MEINT ('Vorgang X erledigen/zuweisen/…'):\n" +
        "Ein Vorgang kann MEHRERE offene Items enthalten — das ist by Design (z.B. ein Kunde stellt in einer Antwort zwei verschiedene Fragen). Vorgehen:\n" +
        "1. Zuerst die offenen Items des Vorgangs ansehen (get_thread / list_items per search=<Vorgangsnummer>, search_in=['number']).\n" +
        "2. Genau EIN offenes Item → dieses bearbeiten.\n" +
        "3. MEHRERE offene Items → inhaltlich bewerten: Betreffen sie dasselbe Anliegen (z.B. zweimal dieselbe Nachfrage), alle bearbeiten. Betreffen sie UNTERSCHIEDLICHE Anliegen, nur das/die eindeutig gemeinte(n) bearbeiten und für die übrigen RÜCKFRAGEN. Im Zweifel (unsicher über die Ähnlichkeit) rückfragen statt blind alle zu bearbeiten.\n" +
        "4. AUSGABE: Item-genau berichten — welche Items bearbeitet wurden (und welche bewusst offen blieben). NICHT 'Vorgang X ist erledigt' formulieren, sondern z.B. 'Das offene Item im Vorgang X ist als erledigt markiert' bzw. die konkrete Zahl.\n\n" +
        "AKTUALITÄT BEI MASSENAKTIONEN (Live-System!):\nGREYHOUND-Listen sind Momentaufnahmen — der Bestand ändert sich laufend (neue Mails, zwischenzeitlich bearbeitet, Kennzeichnung entfernt, gelöscht). Wird eine mutierende Aktion auf eine Menge aus einer frueheren Auflistung angewendet (z.B. 'erledige alle ohne Handlungsbedarf'), NICHT die zuvor gezeigten IDs wiederverwenden. Stattdessen den Filter unmittelbar vor der Aktion mit list_items neu auswerten (include_body_snippet=false — billig, nur Metadaten) und die Bulk-Aktion (item_ids) auf die FRISCHEN Treffer anwenden. So fallen zwischenzeitlich geaenderte Items automatisch heraus. Bei deutlicher Abweichung zur vorher gezeigten Liste oder bei irreversiblen Aktionen (delete_item_permanent) vorher kurz rueckfragen; uebersprungene Items (gesperrt/geloescht) im Ergebnis benennen."
    )]
    [ToolPolicy]
    public async Task<object> SetItemUser(JsonElement user, long? item_id = null, long[]? item_ids = null, string? remark = null)
    {
        // Worked example: item_ids=[12,13] with item_id omitted yields [12,13]; item_id=12 alone
        // yields [12]; item_id=12 together with item_ids=[13] yields only [13], because the array
        // takes precedence inside ItemIds.
        return await itemClassificationService.SetItemUserAsync(ItemIds(item_id, item_ids), user, remark);
    }

    /// <summary>
    /// Like user, group is forwarded as the raw JsonElement whether the client sent a group name or
    /// an id. The description ties the group to the sender address of outgoing mail, which makes
    /// this setter's effect wider than its name suggests.
    /// </summary>
    [McpServerTool(Name = "set_item_group")]
    [Description(
        "Ändert die Gruppe eines GREYHOUND-Items.\n\n" +
        "Die Gruppe bestimmt bei ausgehenden E-Mails auch die Absender-Adresse. Akzeptiert den Gruppennamen (wie in list_groups) oder die numerische ID.\n\n" +
        "BEGRIFFE (Item vs. Vorgang):\n" +
        "Ein VORGANG (thread_number, z.B. 'T-2DA8A96DB4-86') ist eine Sammelmappe und BÜNDELT mehrere Einzel-ITEMS (E-Mails, Notizen, Aufgaben …) mit derselben Vorgangsnummer. Ein Vorgang ist KEIN bearbeitbares Objekt: Status, Erledigt, Bearbeiter, Kennzeichnung, Thema, Gruppe etc. existieren NUR pro Item, nie für den ganzen Vorgang. 'Vorgang erledigen' o.Ä. ist umgangssprachlich — technisch werden immer einzelne Items bearbeitet.\n\n" +
        "WENN DER NUTZER EINEN VORGANG MEINT ('Vorgang X erledigen/zuweisen/…'):\n" +
        "Ein Vorgang kann MEHRERE offene Items enthalten — das ist by Design (z.B. ein Kunde stellt in einer Antwort zwei verschiedene Fragen). Vorgehen:\n" +
        "1. Zuerst die offenen Items des Vorgangs ansehen (get_thread / list_items per search=<Vorgangsnummer>, search_in=['number']).\n" +
        "2. Genau EIN offenes Item → dieses bearbeiten.\n" +
        "3. MEHRERE offene Items → inhaltlich bewerten: Betreffen sie dasselbe Anliegen (z.B. zweimal dieselbe Nachfrage), alle bearbeiten. Betreffen sie UNTERSCHIEDLICHE Anliegen, nur das/die eindeutig gemeinte(n) bearbeiten und für die übrigen RÜCKFRAGEN. Im Zweifel (unsicher über die Ähnlichkeit) rückfragen statt blind alle zu bearbeiten.\n" +
        "4. AUSGABE: Item-genau berichten — welche Items bearbeitet wurden (und welche bewusst offen blieben). NICHT 'Vorgang X ist erledigt' formulieren, sondern z.B. 'Das offene Item im Vorgang X ist als erledigt markiert' bzw. die konkrete Zahl.\n\n" +
        "AKTUALITÄT BEI MASSENAKTIONEN (Live-System!):\nGREYHOUND-Listen sind Momentaufnahmen — der Bestand ändert sich laufend (neue Mails, zwischenzeitlich bearbeitet, Kennzeichnung entfernt, gelöscht). Wird eine mutierende Aktion auf eine Menge aus einer frueheren Auflistung angewendet (z.B. 'erledige alle ohne Handlungsbedarf'), NICHT die zuvor gezeigten IDs wiederverwenden. Stattdessen den Filter unmittelbar vor der Aktion mit list_items neu auswerten (include_body_snippet=false — billig, nur Metadaten) und die Bulk-Aktion (item_ids) auf die FRISCHEN Treffer anwenden. So fallen zwischenzeitlich geaenderte Items automatisch heraus. Bei deutlicher Abweichung zur vorher gezeigten Liste oder bei irreversiblen Aktionen (delete_item_permanent) vorher kurz rueckfragen; uebersprungene Items (gesperrt/geloescht) im Ergebnis benennen."
    )]
    [ToolPolicy]
    public async Task<object> SetItemGroup(JsonElement group, long? item_id = null, long[]? item_ids = null, string? remark = null)
    {
        // Same normalization and call shape as the other bulk setters: the id array first, then
        // the JsonElement, then the optional remark.
        return await itemClassificationService.SetItemGroupAsync(ItemIds(item_id, item_ids), group, remark);
    }

    /// <summary>
    /// The description promises that topic=0 or an empty string clears the topic. That distinction
    /// is made downstream, because the JsonElement reaches the service unchanged; a number 0 and a
    /// string "0" therefore still have different ValueKind values when they get there.
    /// </summary>
    [McpServerTool(Name = "set_item_topic")]
    [Description(
        "Setzt das Thema eines GREYHOUND-Items.\n\n" +
        "Akzeptiert den Themanamen (wie in list_topics) oder die numerische ID. Mit topic=0 oder topic='' wird das Thema entfernt; die Erfolgsantwort enthält dann topic_id=null und topic_name=null.\n\n" +
        "BEGRIFFE (Item vs. Vorgang):\n" +
        "Ein VORGANG (thread_number, z.B. 'T-2DA8A96DB4-86') ist eine Sammelmappe und BÜNDELT mehrere Einzel-ITEMS (E-Mails, Notizen, Aufgaben …) mit derselben Vorgangsnummer. Ein Vorgang ist KEIN bearbeitbares Objekt: Status, Erledigt, Bearbeiter, Kennzeichnung, Thema, Gruppe etc. existieren NUR pro Item, nie für den ganzen Vorgang. 'Vorgang erledigen' o.Ä. ist umgangssprachlich — technisch werden immer einzelne Items bearbeitet.\n\n" +
        "WENN DER NUTZER EINEN VORGANG MEINT ('Vorgang X erledigen/zuweisen/…'):\n" +
        "Ein Vorgang kann MEHRERE offene Items enthalten — das ist by Design (z.B. ein Kunde stellt in einer Antwort zwei verschiedene Fragen). Vorgehen:\n" +
        "1. Zuerst die offenen Items des Vorgangs ansehen (get_thread / list_items per search=<Vorgangsnummer>, search_in=['number']).\n" +
        "2. Genau EIN offenes Item → dieses bearbeiten.\n" +
        "3. MEHRERE offene Items → inhaltlich bewerten: Betreffen sie dasselbe Anliegen (z.B. zweimal dieselbe Nachfrage), alle bearbeiten. Betreffen sie UNTERSCHIEDLICHE Anliegen, nur das/die eindeutig gemeinte(n) bearbeiten und für die übrigen RÜCKFRAGEN. Im Zweifel (unsicher über die Ähnlichkeit) rückfragen statt blind alle zu bearbeiten.\n" +
        "4. AUSGABE: Item-genau berichten — welche Items bearbeitet wurden (und welche bewusst offen blieben). NICHT 'Vorgang X ist erledigt' formulieren, sondern z.B. 'Das offene Item im Vorgang X ist als erledigt markiert' bzw. die konkrete Zahl.\n\n" +
        "AKTUALITÄT BEI MASSENAKTIONEN (Live-System!):\nGREYHOUND-Listen sind Momentaufnahmen — der Bestand ändert sich laufend (neue Mails, zwischenzeitlich bearbeitet, Kennzeichnung entfernt, gelöscht). Wird eine mutierende Aktion auf eine Menge aus einer frueheren Auflistung angewendet (z.B. 'erledige alle ohne Handlungsbedarf'), NICHT die zuvor gezeigten IDs wiederverwenden. Stattdessen den Filter unmittelbar vor der Aktion mit list_items neu auswerten (include_body_snippet=false — billig, nur Metadaten) und die Bulk-Aktion (item_ids) auf die FRISCHEN Treffer anwenden. So fallen zwischenzeitlich geaenderte Items automatisch heraus. Bei deutlicher Abweichung zur vorher gezeigten Liste oder bei irreversiblen Aktionen (delete_item_permanent) vorher kurz rueckfragen; uebersprungene Items (gesperrt/geloescht) im Ergebnis benennen."
    )]
    [ToolPolicy]
    public async Task<object> SetItemTopic(JsonElement topic, long? item_id = null, long[]? item_ids = null, string? remark = null)
    {
        // The normalized ids, the unchanged topic element and the remark are forwarded in that
        // order; the service result is awaited and returned without reshaping.
        return await itemClassificationService.SetItemTopicAsync(ItemIds(item_id, item_ids), topic, remark);
    }

    /// <summary>
    /// In the description, Kennzeichnung is the domain term for a color label. Clearing the label
    /// with 0 or an empty string works the same way as for topics and is likewise left to the
    /// service.
    /// </summary>
    [McpServerTool(Name = "set_item_color")]
    [Description(
        "Setzt die Kennzeichnung (Farbe) eines GREYHOUND-Items.\n\n" +
        "In der GREYHOUND-Domäne heißen Farben 'Kennzeichnungen'. Akzeptiert den Namen (wie in list_colors) oder die numerische ID. Mit color=0 oder color='' wird die Kennzeichnung entfernt.\n\n" +
        "BEGRIFFE (Item vs. Vorgang):\n" +
        "Ein VORGANG (thread_number, z.B. 'T-2DA8A96DB4-86') ist eine Sammelmappe und BÜNDELT mehrere Einzel-ITEMS (E-Mails, Notizen, Aufgaben …) mit derselben Vorgangsnummer. Ein Vorgang ist KEIN bearbeitbares Objekt: Status, Erledigt, Bearbeiter, Kennzeichnung, Thema, Gruppe etc. existieren NUR pro Item, nie für den ganzen Vorgang. 'Vorgang erledigen' o.Ä. ist umgangssprachlich — technisch werden immer einzelne Items bearbeitet.\n\n" +
        "WENN DER NUTZER EINEN VORGANG MEINT ('Vorgang X erledigen/zuweisen/…'):\n" +
        "Ein Vorgang kann MEHRERE offene Items enthalten — das ist by Design (z.B. ein Kunde stellt in einer Antwort zwei verschiedene Fragen). Vorgehen:\n" +
        "1. Zuerst die offenen Items des Vorgangs ansehen (get_thread / list_items per search=<Vorgangsnummer>, search_in=['number']).\n" +
        "2. Genau EIN offenes Item → dieses bearbeiten.\n" +
        "3. MEHRERE offene Items → inhaltlich bewerten: Betreffen sie dasselbe Anliegen (z.B. zweimal dieselbe Nachfrage), alle bearbeiten. Betreffen sie UNTERSCHIEDLICHE Anliegen, nur das/die eindeutig gemeinte(n) bearbeiten und für die übrigen RÜCKFRAGEN. Im Zweifel (unsicher über die Ähnlichkeit) rückfragen statt blind alle zu bearbeiten.\n" +
        "4. AUSGABE: Item-genau berichten — welche Items bearbeitet wurden (und welche bewusst offen blieben). NICHT 'Vorgang X ist erledigt' formulieren, sondern z.B. 'Das offene Item im Vorgang X ist als erledigt markiert' bzw. die konkrete Zahl.\n\n" +
        "AKTUALITÄT BEI MASSENAKTIONEN (Live-System!):\nGREYHOUND-Listen sind Momentaufnahmen — der Bestand ändert sich laufend (neue Mails, zwischenzeitlich bearbeitet, Kennzeichnung entfernt, gelöscht). Wird eine mutierende Aktion auf eine Menge aus einer frueheren Auflistung angewendet (z.B. 'erledige alle ohne Handlungsbedarf'), NICHT die zuvor gezeigten IDs wiederverwenden. Stattdessen den Filter unmittelbar vor der Aktion mit list_items neu auswerten (include_body_snippet=false — billig, nur Metadaten) und die Bulk-Aktion (item_ids) auf die FRISCHEN Treffer anwenden. So fallen zwischenzeitlich geaenderte Items automatisch heraus. Bei deutlicher Abweichung zur vorher gezeigten Liste oder bei irreversiblen Aktionen (delete_item_permanent) vorher kurz rueckfragen; uebersprungene Items (gesperrt/geloescht) im Ergebnis benennen."
    )]
    [ToolPolicy]
    public async Task<object> SetItemColor(JsonElement color, long? item_id = null, long[]? item_ids = null, string? remark = null)
    {
        // The call shape matches SetItemTopic; only the target method and the meaning of the
        // JsonElement differ.
        return await itemClassificationService.SetItemColorAsync(ItemIds(item_id, item_ids), color, remark);
    }

    /// <summary>
    /// add_item_contact works on a single item only. item_id is a required, non-nullable long, so
    /// it bypasses ItemIds entirely. kind and the two letter-related booleans are nullable and stay
    /// null when omitted, so the service receives null rather than false or 0 for an absent value.
    /// The method returns the service task directly instead of awaiting it.
    /// </summary>
    [McpServerTool(Name = "add_item_contact")]
    [Description(
        "Verknüpft einen GREYHOUND-Kontakt mit einem einzelnen Item.\n\n" +
        "contact_id ist die ID des Kontakts; item_id die ID des Items. kind ist der optionale GREYHOUND-Klassifizierungstyp. set_document_sender und set_document_receiver sind nur für Briefe relevant und markieren den Kontakt als Absender bzw. Empfänger. remark ist optional."
    )]
    [ToolPolicy]
    public Task<IReadOnlyDictionary<string, object?>> AddItemContact(long item_id, long contact_id, int? kind = null, bool? set_document_sender = null, bool? set_document_receiver = null, string? remark = null)
        => itemClassificationService.AddItemContactAsync(item_id, contact_id, kind, set_document_sender, set_document_receiver, remark);

    /// <summary>
    /// Its policy is marked Destructive. According to the description, only the link between
    /// contact and item is removed, not the contact itself. Like AddItemContact, it takes exactly
    /// one item and one contact and returns the service task directly.
    /// </summary>
    [McpServerTool(Name = "delete_item_contact")]
    [Description(
        "Entfernt die Verknüpfung eines GREYHOUND-Kontakts mit einem Item. Der Kontakt selbst wird nicht gelöscht.\n\n" +
        "contact_id ist die ID des Kontakts; item_id die ID des Items. remark ist optional."
    )]
    [ToolPolicy(Destructive = true)]
    public Task<IReadOnlyDictionary<string, object?>> DeleteItemContact(long item_id, long contact_id, string? remark = null)
        => itemClassificationService.DeleteItemContactAsync(item_id, contact_id, remark);

    /// <summary>
    /// value defaults to true, so a call to set_item_done without value marks the items done. An
    /// explicit value=false is needed to undo it. The description separates this flag from the
    /// state set by set_item_state.
    /// </summary>
    [McpServerTool(Name = "set_item_done")]
    [Description(
        "Markiert ein GREYHOUND-Item als erledigt oder widerruft das.\n\n" +
        "Setzt den 'Done'-Flag ohne den Status zu ändern. Für vollständige Statusänderung besser set_item_state verwenden.\n\n" +
        "BEGRIFFE (Item vs. Vorgang):\n" +
        "Ein VORGANG (thread_number, z.B. 'T-2DA8A96DB4-86') ist eine Sammelmappe und BÜNDELT mehrere Einzel-ITEMS (E-Mails, Notizen, Aufgaben …) mit derselben Vorgangsnummer. Ein Vorgang ist KEIN bearbeitbares Objekt: Status, Erledigt, Bearbeiter, Kennzeichnung, Thema, Gruppe etc. existieren NUR pro Item, nie für den ganzen Vorgang. 'Vorgang erledigen' o.Ä. ist umgangssprachlich — technisch werden immer einzelne Items bearbeitet.\n\n" +
        "WENN DER NUTZER EINEN VORGANG MEINT ('Vorgang X erledigen/zuweisen/…'):\n" +
        "Ein Vorgang kann MEHRERE offene Items enthalten — das ist by Design (z.B. ein Kunde stellt in einer Antwort zwei verschiedene Fragen). Vorgehen:\n" +
        "1. Zuerst die offenen Items des Vorgangs ansehen (get_thread / list_items per search=<Vorgangsnummer>, search_in=['number']).\n" +
        "2. Genau EIN offenes Item → dieses bearbeiten.\n" +
        "3. MEHRERE offene Items → inhaltlich bewerten: Betreffen sie dasselbe Anliegen (z.B. zweimal dieselbe Nachfrage), alle bearbeiten. Betreffen sie UNTERSCHIEDLICHE Anliegen, nur das/die eindeutig gemeinte(n) bearbeiten und für die übrigen RÜCKFRAGEN. Im Zweifel (unsicher über die Ähnlichkeit) rückfragen statt blind alle zu bearbeiten.\n" +
        "4. AUSGABE: Item-genau berichten — welche Items bearbeitet wurden (und welche bewusst offen blieben). NICHT 'Vorgang X ist erledigt' formulieren, sondern z.B. 'Das offene Item im Vorgang X ist als erledigt markiert' bzw. die konkrete Zahl.\n\n" +
        "AKTUALITÄT BEI MASSENAKTIONEN (Live-System!):\nGREYHOUND-Listen sind Momentaufnahmen — der Bestand ändert sich laufend (neue Mails, zwischenzeitlich bearbeitet, Kennzeichnung entfernt, gelöscht). Wird eine mutierende Aktion auf eine Menge aus einer frueheren Auflistung angewendet (z.B. 'erledige alle ohne Handlungsbedarf'), NICHT die zuvor gezeigten IDs wiederverwenden. Stattdessen den Filter unmittelbar vor der Aktion mit list_items neu auswerten (include_body_snippet=false — billig, nur Metadaten) und die Bulk-Aktion (item_ids) auf die FRISCHEN Treffer anwenden. So fallen zwischenzeitlich geaenderte Items automatisch heraus. Bei deutlicher Abweichung zur vorher gezeigten Liste oder bei irreversiblen Aktionen (delete_item_permanent) vorher kurz rueckfragen; uebersprungene Items (gesperrt/geloescht) im Ergebnis benennen."
    )]
    [ToolPolicy]
    public async Task<object> SetItemDone(bool value = true, long? item_id = null, long[]? item_ids = null, string? remark = null)
    {
        // The same id normalization applies: one item, many items, or an empty array when neither
        // argument was supplied.
        return await itemClassificationService.SetItemDoneAsync(ItemIds(item_id, item_ids), value, remark);
    }

    /// <summary>
    /// Same shape as set_item_done: a boolean flag that is true by default, applied to one or many
    /// items. The description restricts this flag to communication kinds and tells the caller not
    /// to retry a rejected item.
    /// </summary>
    [McpServerTool(Name = "set_item_waiting")]
    [Description(
        "Setzt oder entfernt den Wartend-Flag eines GREYHOUND-Items.\n\n" +
        "NUR FÜR NACHRICHTEN-ITEMS:\nDer Wartend-Flag existiert nur bei Kommunikations-Items (kind: email, fax, letter, message, call). Bei note, task, appointment, contact und file lehnt GREYHOUND den Aufruf ab. Den Fehler NICHT mit demselben Item wiederholen, sondern dem Nutzer melden.\n\n" +
        "BEGRIFFE (Item vs. Vorgang):\n" +
        "Ein VORGANG (thread_number, z.B. 'T-2DA8A96DB4-86') ist eine Sammelmappe und BÜNDELT mehrere Einzel-ITEMS (E-Mails, Notizen, Aufgaben …) mit derselben Vorgangsnummer. Ein Vorgang ist KEIN bearbeitbares Objekt: Status, Erledigt, Bearbeiter, Kennzeichnung, Thema, Gruppe etc. existieren NUR pro Item, nie für den ganzen Vorgang. 'Vorgang erledigen' o.Ä. ist umgangssprachlich — technisch werden immer einzelne Items bearbeitet.\n\n" +
        "WENN DER NUTZER EINEN VORGANG MEINT ('Vorgang X erledigen/zuweisen/…'):\n" +
        "Ein Vorgang kann MEHRERE offene Items enthalten — das ist by Design (z.B. ein Kunde stellt in einer Antwort zwei verschiedene Fragen). Vorgehen:\n" +
        "1. Zuerst die offenen Items des Vorgangs ansehen (get_thread / list_items per search=<Vorgangsnummer>, search_in=['number']).\n" +
        "2. Genau EIN offenes Item → dieses bearbeiten.\n" +
        "3. MEHRERE offene Items → inhaltlich bewerten: Betreffen sie dasselbe Anliegen (z.B. zweimal dieselbe Nachfrage), alle bearbeiten. Betreffen sie UNTERSCHIEDLICHE Anliegen, nur das/die eindeutig gemeinte(n) bearbeiten und für die übrigen RÜCKFRAGEN. Im Zweifel (unsicher über die Ähnlichkeit) rückfragen statt blind alle zu bearbeiten.\n" +
        "4. AUSGABE: Item-genau berichten — welche Items bearbeitet wurden (und welche bewusst offen blieben). NICHT 'Vorgang X ist erledigt' formulieren, sondern z.B. 'Das offene Item im Vorgang X ist als erledigt markiert' bzw. die konkrete Zahl.\n\n" +
        "AKTUALITÄT BEI MASSENAKTIONEN (Live-System!):\nGREYHOUND-Listen sind Momentaufnahmen — der Bestand ändert sich laufend (neue Mails, zwischenzeitlich bearbeitet, Kennzeichnung entfernt, gelöscht). Wird eine mutierende Aktion auf eine Menge aus einer frueheren Auflistung angewendet (z.B. 'erledige alle ohne Handlungsbedarf'), NICHT die zuvor gezeigten IDs wiederverwenden. Stattdessen den Filter unmittelbar vor der Aktion mit list_items neu auswerten (include_body_snippet=false — billig, nur Metadaten) und die Bulk-Aktion (item_ids) auf die FRISCHEN Treffer anwenden. So fallen zwischenzeitlich geaenderte Items automatisch heraus. Bei deutlicher Abweichung zur vorher gezeigten Liste oder bei irreversiblen Aktionen (delete_item_permanent) vorher kurz rueckfragen; uebersprungene Items (gesperrt/geloescht) im Ergebnis benennen."
    )]
    [ToolPolicy]
    public async Task<object> SetItemWaiting(bool value = true, long? item_id = null, long[]? item_ids = null, string? remark = null)
    {
        // value is forwarded exactly as received, so the service decides whether setting an
        // already-set flag is an error or does nothing.
        return await itemClassificationService.SetItemWaitingAsync(ItemIds(item_id, item_ids), value, remark);
    }

    /// <summary>
    /// set_item_trash is the reversible removal. Its policy carries no Destructive flag, unlike
    /// delete_item_contact, delete_topic and delete_color. The description pins the everyday word
    /// for deleting to this tool and not to permanent removal.
    /// </summary>
    [McpServerTool(Name = "set_item_trash")]
    [Description(
        "Legt ein GREYHOUND-Item in den Papierkorb (value=True) oder stellt es wieder her (value=False).\n\n" +
        "WICHTIG — Sprachgebrauch in GREYHOUND:\n" +
        "'Löschen' bedeutet immer dieses Tool: das deleted-Flag setzen, reversibel, Papierkorb. Wiederherstellung jederzeit möglich.\n\n" +
        "NUR bei expliziter Anfrage nach 'endgültigem Löschen' oder 'permanent löschen' das separate Tool delete_item_permanent verwenden — das ist IRREVERSIBEL.\n\n" +
        "BEGRIFFE (Item vs. Vorgang):\n" +
        "Ein VORGANG (thread_number, z.B. 'T-2DA8A96DB4-86') ist eine Sammelmappe und BÜNDELT mehrere Einzel-ITEMS (E-Mails, Notizen, Aufgaben …) mit derselben Vorgangsnummer. Ein Vorgang ist KEIN bearbeitbares Objekt: Status, Erledigt, Bearbeiter, Kennzeichnung, Thema, Gruppe etc. existieren NUR pro Item, nie für den ganzen Vorgang. 'Vorgang erledigen' o.Ä. ist umgangssprachlich — technisch werden immer einzelne Items bearbeitet.\n\n" +
        "WENN DER NUTZER EINEN VORGANG MEINT ('Vorgang X erledigen/zuweisen/…'):\n" +
        "Ein Vorgang kann MEHRERE offene Items enthalten — das ist by Design (z.B. ein Kunde stellt in einer Antwort zwei verschiedene Fragen). Vorgehen:\n" +
        "1. Zuerst die offenen Items des Vorgangs ansehen (get_thread / list_items per search=<Vorgangsnummer>, search_in=['number']).\n" +
        "2. Genau EIN offenes Item → dieses bearbeiten.\n" +
        "3. MEHRERE offene Items → inhaltlich bewerten: Betreffen sie dasselbe Anliegen (z.B. zweimal dieselbe Nachfrage), alle bearbeiten. Betreffen sie UNTERSCHIEDLICHE Anliegen, nur das/die eindeutig gemeinte(n) bearbeiten und für die übrigen RÜCKFRAGEN. Im Zweifel (unsicher über die Ähnlichkeit) rückfragen statt blind alle zu bearbeiten.\n" +
        "4. AUSGABE: Item-genau berichten — welche Items bearbeitet wurden (und welche bewusst offen blieben). NICHT 'Vorgang X ist erledigt' formulieren, sondern z.B. 'Das offene Item im Vorgang X ist als erledigt markiert' bzw. die konkrete Zahl.\n\n" +
        "AKTUALITÄT BEI MASSENAKTIONEN (Live-System!):\nGREYHOUND-Listen sind Momentaufnahmen — der Bestand ändert sich laufend (neue Mails, zwischenzeitlich bearbeitet, Kennzeichnung entfernt, gelöscht). Wird eine mutierende Aktion auf eine Menge aus einer frueheren Auflistung angewendet (z.B. 'erledige alle ohne Handlungsbedarf'), NICHT die zuvor gezeigten IDs wiederverwenden. Stattdessen den Filter unmittelbar vor der Aktion mit list_items neu auswerten (include_body_snippet=false — billig, nur Metadaten) und die Bulk-Aktion (item_ids) auf die FRISCHEN Treffer anwenden. So fallen zwischenzeitlich geaenderte Items automatisch heraus. Bei deutlicher Abweichung zur vorher gezeigten Liste oder bei irreversiblen Aktionen (delete_item_permanent) vorher kurz rueckfragen; uebersprungene Items (gesperrt/geloescht) im Ergebnis benennen."
    )]
    [ToolPolicy]
    public async Task<object> SetItemTrash(bool value = true, long? item_id = null, long[]? item_ids = null, string? remark = null)
    {
        // value=false restores items from the trash; the same id array shape and remark apply as
        // for every other flag setter.
        return await itemClassificationService.SetItemTrashAsync(ItemIds(item_id, item_ids), value, remark);
    }

    /// <summary>
    /// Another boolean flag setter with value defaulting to true. Unlike the state, waiting and
    /// spam tools, its description sets no restriction on item kind.
    /// </summary>
    [McpServerTool(Name = "set_item_escalated")]
    [Description(
        "Setzt oder entfernt das Eskaliert-Flag eines GREYHOUND-Items.\n\n" +
        "Eskalierte Items erscheinen in Eskalations-Filtern und signalisieren erhöhte Dringlichkeit — typisch bei SLA-Verletzungen oder kritischen Kundenanliegen.\n\n" +
        "BEGRIFFE (Item vs. Vorgang):\n" +
        "Ein VORGANG (thread_number, z.B. 'T-2DA8A96DB4-86') ist eine Sammelmappe und BÜNDELT mehrere Einzel-ITEMS (E-Mails, Notizen, Aufgaben …) mit derselben Vorgangsnummer. Ein Vorgang ist KEIN bearbeitbares Objekt: Status, Erledigt, Bearbeiter, Kennzeichnung, Thema, Gruppe etc. existieren NUR pro Item, nie für den ganzen Vorgang. 'Vorgang erledigen' o.Ä. ist umgangssprachlich — technisch werden immer einzelne Items bearbeitet.\n\n" +
        "WENN DER NUTZER EINEN VORGANG MEINT ('Vorgang X erledigen/zuweisen/…'):\n" +
        "Ein Vorgang kann MEHRERE offene Items enthalten — das ist by Design (z.B. ein Kunde stellt in einer Antwort zwei verschiedene Fragen). Vorgehen:\n" +
        "1. Zuerst die offenen Items des Vorgangs ansehen (get_thread / list_items per search=<Vorgangsnummer>, search_in=['number']).\n" +
        "2. Genau EIN offenes Item → dieses bearbeiten.\n" +
        "3. MEHRERE offene Items → inhaltlich bewerten: Betreffen sie dasselbe Anliegen (z.B. zweimal dieselbe Nachfrage), alle bearbeiten. Betreffen sie UNTERSCHIEDLICHE Anliegen, nur das/die eindeutig gemeinte(n) bearbeiten und für die übrigen RÜCKFRAGEN. Im Zweifel (unsicher über die Ähnlichkeit) rückfragen statt blind alle zu bearbeiten.\n" +
        "4. AUSGABE: Item-genau berichten — welche Items bearbeitet wurden (und welche bewusst offen blieben). NICHT 'Vorgang X ist erledigt' formulieren, sondern z.B. 'Das offene Item im Vorgang X ist als erledigt markiert' bzw. die konkrete Zahl.\n\n" +
        "AKTUALITÄT BEI MASSENAKTIONEN (Live-System!):\nGREYHOUND-Listen sind Momentaufnahmen — der Bestand ändert sich laufend (neue Mails, zwischenzeitlich bearbeitet, Kennzeichnung entfernt, gelöscht). Wird eine mutierende Aktion auf eine Menge aus einer frueheren Auflistung angewendet (z.B. 'erledige alle ohne Handlungsbedarf'), NICHT die zuvor gezeigten IDs wiederverwenden. Stattdessen den Filter unmittelbar vor der Aktion mit list_items neu auswerten (include_body_snippet=false — billig, nur Metadaten) und die Bulk-Aktion (item_ids) auf die FRISCHEN Treffer anwenden. So fallen zwischenzeitlich geaenderte Items automatisch heraus. Bei deutlicher Abweichung zur vorher gezeigten Liste oder bei irreversiblen Aktionen (delete_item_permanent) vorher kurz rueckfragen; uebersprungene Items (gesperrt/geloescht) im Ergebnis benennen."
    )]
    [ToolPolicy]
    public async Task<object> SetItemEscalated(bool value = true, long? item_id = null, long[]? item_ids = null, string? remark = null)
    {
        // Forwarded unchanged after ItemIds, like every other flag setter in this class.
        return await itemClassificationService.SetItemEscalatedAsync(ItemIds(item_id, item_ids), value, remark);
    }

    /// <summary>
    /// The description limits spam marking to communication kinds, as for state and waiting. This
    /// wrapper cannot tell kinds apart, so the restriction takes effect, if at all, in
    /// SetItemSpamAsync or beyond.
    /// </summary>
    [McpServerTool(Name = "set_item_spam")]
    [Description(
        "Markiert ein GREYHOUND-Item als Spam oder hebt die Markierung auf.\n\n" +
        "Spam-Items werden aus der normalen Ansicht gefiltert. Verwenden wenn eine eingehende Nachricht als unerwünschte Werbung oder Massenmailversand erkannt wurde.\n\n" +
        "NUR FÜR NACHRICHTEN-ITEMS:\nEine Spam-Markierung gibt es nur bei Kommunikations-Items (kind: email, fax, letter, message, call). Bei note, task, appointment, contact und file lehnt GREYHOUND den Aufruf ab. Den Fehler NICHT mit demselben Item wiederholen, sondern dem Nutzer melden.\n\n" +
        "BEGRIFFE (Item vs. Vorgang):\n" +
        "Ein VORGANG (thread_number, z.B. 'T-2DA8A96DB4-86') ist eine Sammelmappe und BÜNDELT mehrere Einzel-ITEMS (E-Mails, Notizen, Aufgaben …) mit derselben Vorgangsnummer. Ein Vorgang ist KEIN bearbeitbares Objekt: Status, Erledigt, Bearbeiter, Kennzeichnung, Thema, Gruppe etc. existieren NUR pro Item, nie für den ganzen Vorgang. 'Vorgang erledigen' o.Ä. ist umgangssprachlich — technisch werden immer einzelne Items bearbeitet.\n\n" +
        "WENN DER NUTZER EINEN VORGANG MEINT ('Vorgang X erledigen/zuweisen/…'):\n" +
        "Ein Vorgang kann MEHRERE offene Items enthalten — das ist by Design (z.B. ein Kunde stellt in einer Antwort zwei verschiedene Fragen). Vorgehen:\n" +
        "1. Zuerst die offenen Items des Vorgangs ansehen (get_thread / list_items per search=<Vorgangsnummer>, search_in=['number']).\n" +
        "2. Genau EIN offenes Item → dieses bearbeiten.\n" +
        "3. MEHRERE offene Items → inhaltlich bewerten: Betreffen sie dasselbe Anliegen (z.B. zweimal dieselbe Nachfrage), alle bearbeiten. Betreffen sie UNTERSCHIEDLICHE Anliegen, nur das/die eindeutig gemeinte(n) bearbeiten und für die übrigen RÜCKFRAGEN. Im Zweifel (unsicher über die Ähnlichkeit) rückfragen statt blind alle zu bearbeiten.\n" +
        "4. AUSGABE: Item-genau berichten — welche Items bearbeitet wurden (und welche bewusst offen blieben). NICHT 'Vorgang X ist erledigt' formulieren, sondern z.B. 'Das offene Item im Vorgang X ist als erledigt markiert' bzw. die konkrete Zahl.\n\n" +
        "AKTUALITÄT BEI MASSENAKTIONEN (Live-System!):\nGREYHOUND-Listen sind Momentaufnahmen — der Bestand ändert sich laufend (neue Mails, zwischenzeitlich bearbeitet, Kennzeichnung entfernt, gelöscht). Wird eine mutierende Aktion auf eine Menge aus einer frueheren Auflistung angewendet (z.B. 'erledige alle ohne Handlungsbedarf'), NICHT die zuvor gezeigten IDs wiederverwenden. Stattdessen den Filter unmittelbar vor der Aktion mit list_items neu auswerten (include_body_snippet=false — billig, nur Metadaten) und die Bulk-Aktion (item_ids) auf die FRISCHEN Treffer anwenden. So fallen zwischenzeitlich geaenderte Items automatisch heraus. Bei deutlicher Abweichung zur vorher gezeigten Liste oder bei irreversiblen Aktionen (delete_item_permanent) vorher kurz rueckfragen; uebersprungene Items (gesperrt/geloescht) im Ergebnis benennen."
    )]
    [ToolPolicy]
    public async Task<object> SetItemSpam(bool value = true, long? item_id = null, long[]? item_ids = null, string? remark = null)
    {
        // value=false removes the spam mark; the call shape is identical to the other flag
        // setters.
        return await itemClassificationService.SetItemSpamAsync(ItemIds(item_id, item_ids), value, remark);
    }

    /// <summary>
    /// Unlike the other bulk setters, this description omits the thread-versus-item block and keeps
    /// only the snapshot guidance. It also states that read status belongs to the signed-in user
    /// alone, which separates this tool from the shared flags above.
    /// </summary>
    [McpServerTool(Name = "set_item_read")]
    [Description("Setzt den dauerhaften Gelesen-Status eines oder mehrerer GREYHOUND-Items fuer den AKTUELLEN Benutzer. Der Lesestatus ist benutzerbezogen - dieser Aufruf betrifft NUR den eingeloggten Benutzer, nicht andere. value=true (gelesen) / false (ungelesen). Mehrere Items auf einmal via item_ids (Bulk). Kein Lock noetig. (Die gelbe Echtzeit-Praesenz 'liest gerade' ist etwas anderes und wird hier bewusst nicht gesetzt.)\n\n" +
        "AKTUALITÄT BEI MASSENAKTIONEN (Live-System!):\nGREYHOUND-Listen sind Momentaufnahmen — der Bestand ändert sich laufend (neue Mails, zwischenzeitlich bearbeitet, Kennzeichnung entfernt, gelöscht). Wird eine mutierende Aktion auf eine Menge aus einer frueheren Auflistung angewendet (z.B. 'erledige alle ohne Handlungsbedarf'), NICHT die zuvor gezeigten IDs wiederverwenden. Stattdessen den Filter unmittelbar vor der Aktion mit list_items neu auswerten (include_body_snippet=false — billig, nur Metadaten) und die Bulk-Aktion (item_ids) auf die FRISCHEN Treffer anwenden. So fallen zwischenzeitlich geaenderte Items automatisch heraus. Bei deutlicher Abweichung zur vorher gezeigten Liste oder bei irreversiblen Aktionen (delete_item_permanent) vorher kurz rueckfragen; uebersprungene Items (gesperrt/geloescht) im Ergebnis benennen.")]
    [ToolPolicy]
    public async Task<object> SetItemRead(bool value = true, long? item_id = null, long[]? item_ids = null, string? remark = null)
    {
        // remark is accepted and forwarded even for this per-user read flag, keeping the parameter
        // list uniform with the other setters.
        return await itemClassificationService.SetItemReadAsync(ItemIds(item_id, item_ids), value, remark);
    }

    /// <summary>
    /// This tool goes to itemNumberService rather than the classification service. number is
    /// forwarded as given; the format the description spells out, a letter, ten characters and a
    /// checksum, is not checked in this method.
    /// </summary>
    [McpServerTool(Name = "set_item_task_number")]
    [Description(
        "Setzt die Vorgangsnummer (thread number) eines oder mehrerer Items.\n\n" +
        "Verschiebt die angegebenen Elemente in den Vorgang mit dieser Nummer. number muss eine GÜLTIGE, vollständige GREYHOUND-Vorgangsnummer sein: <Buchstabe>-<10 Zeichen A-Z/0-9>-<Prüfsumme>. Der Server validiert Format UND Prüfsumme; frei erfundene Nummern werden abgelehnt. Praktisch verwendet man meist die Nummer eines bestehenden Vorgangs, um Elemente zusammenzuführen.\n\n" +
        "all_items_in_thread=false: Nur die angegebenen Elemente werden verschoben.\n" +
        "all_items_in_thread=true: Der komplette bisherige Vorgang jedes angegebenen Elements wird mitverschoben (allItemsInTask).\n\n" +
        "Wie andere Setter benötigt das Tool einen Lock: bei einem Item einzeln, bei mehreren Items als Bulk-Lock. Die Rückgabe enthält ok, item_ids, number und all_items_in_thread.")]
    [ToolPolicy]
    public async Task<object> SetItemTaskNumber(string number, bool all_items_in_thread = false, long? item_id = null, long[]? item_ids = null, string? remark = null)
    {
        // all_items_in_thread defaults to false, so only the listed items move unless the client
        // explicitly asks for whole threads. The argument order differs from the tool signature:
        // the id array first, then number, the boolean and remark.
        return await itemNumberService.SetItemTaskNumberAsync(ItemIds(item_id, item_ids), number, all_items_in_thread, remark);
    }

    /// <summary>
    /// Config = true appears on exactly the six catalog tools in this class and on none of the
    /// item-level ones. color is a required JsonElement, so hex text, rgb text, a color name or a
    /// raw integer all reach the service without parsing here.
    /// </summary>
    [McpServerTool(Name = "create_color")]
    [Description(
        "Legt eine neue Kennzeichnung (Color-Label) an.\n\n" +
        "color ist Pflicht und akzeptiert Hex (#RRGGBB, RRGGBB oder #RGB), r,g,b bzw. rgb(r,g,b), gebräuchliche Farbnamen (z.B. rot, gruen, blau, orange) oder einen rohen Delphi-BGR-Integer. GREYHOUND speichert Farbwerte als BGR: B<<16 | G<<8 | R.\n\n" +
        "Sichtbarkeit: Kennzeichnungen werden systemweit angelegt und über Sichtbarkeits-Kategorien (categories) gesteuert. Ohne CategoryRef sieht niemand die Kennzeichnung. categories akzeptiert Namen oder IDs. Ohne categories sucht das Tool die Kategorie 'Alle Mitarbeiter'; fehlt sie, wird NICHT angelegt, sondern status='need_categories' mit available_categories zurückgegeben. Dann beim Nutzer nachfragen und mit categories=[...] erneut aufrufen.\n\n" +
        "Duplikate: Existiert der Name bereits, liefert das Tool status='duplicate' mit den bestehenden IDs und Farben und legt nichts an. Mit create_anyway=true kann das Anlegen ausdrücklich erzwungen werden. Nach erfolgreichem Anlegen wird der Farbkatalog aktualisiert; die Rückgabe enthält status='created', id, name, color, code und category_refs. Das Anlegen benötigt keinen Lock.")]
    [ToolPolicy(Config = true)]
    public async Task<object> CreateColor(string name, JsonElement color, JsonElement[]? categories = null, string? description = null, bool create_anyway = false)
    {
        // categories?.Cast<object?>().ToArray() keeps an omitted list as null but turns a supplied
        // one, even an empty one, into an object?[] of boxed JsonElement values in the same order,
        // duplicates included. For example, ["Sales", 4] becomes a two-element array holding a
        // String-kind element and a Number-kind element.
        return await assignmentService.CreateColorAsync(
            name,
            color,
            categories?.Cast<object?>().ToArray(),
            description,
            create_anyway);
    }

    /// <summary>
    /// parent is a nullable JsonElement that is null when omitted, so a top-level topic is
    /// requested simply by leaving parent out. A supplied parent reaches the service as the raw
    /// element, whether it is a name, a path or an id.
    /// </summary>
    [McpServerTool(Name = "create_topic")]
    [Description(
        "Legt ein neues Thema (Topic) an.\n\n" +
        "Themen sind hierarchisch: parent (Name, vollständiger Pfad oder ID eines bestehenden Themas) macht das neue Thema zum Unterthema. Gleiche Themennamen auf unterschiedlichen Ebenen sind erlaubt.\n\n" +
        "Sichtbarkeit: Themen werden systemweit angelegt und über Sichtbarkeits-Kategorien (categories) gesteuert. Ohne CategoryRef sieht niemand das Thema. categories akzeptiert Namen oder IDs. Ohne categories sucht das Tool die Kategorie 'Alle Mitarbeiter'; fehlt sie, wird NICHT angelegt, sondern status='need_categories' mit available_categories zurückgegeben. Dann beim Nutzer nachfragen und mit categories=[...] erneut aufrufen.\n\n" +
        "Duplikate: Existiert Name plus Elternebene bereits, liefert das Tool status='duplicate' mit den bestehenden IDs und Pfaden und legt nichts an. Mit create_anyway=true kann das Anlegen ausdrücklich erzwungen werden. Nach erfolgreichem Anlegen wird der Themenkatalog aktualisiert; die Rückgabe enthält status='created', id, name, path, parent_ref und category_refs. Das Anlegen benötigt keinen Lock.")]
    [ToolPolicy(Config = true)]
    public async Task<object> CreateTopic(string name, JsonElement? parent = null, JsonElement[]? categories = null, string? description = null, bool create_anyway = false)
    {
        // The categories conversion matches CreateColor. create_anyway is forwarded last and
        // defaults to false, so duplicate handling stays with the service unless the client forces
        // creation.
        return await assignmentService.CreateTopicAsync(
            name,
            parent,
            categories?.Cast<object?>().ToArray(),
            description,
            create_anyway);
    }

    /// <summary>
    /// update_topic takes its target as the JsonElement topic, and every change field is nullable.
    /// Each omitted field is forwarded as null, and that null is the only marker the service gets
    /// for "leave unchanged".
    /// </summary>
    [McpServerTool(Name = "update_topic")]
    [Description(
        "Ändert ein bestehendes Thema (Topic): Name, übergeordnetes Thema, Sichtbarkeits-Kategorien und/oder Beschreibung.\n\n" +
        "topic ist Pflicht (Name, vollständiger Pfad oder ID; bei mehrdeutigen Namen Pfad oder ID angeben). Nur übergebene Felder werden geändert, alles andere bleibt. parent verschiebt das Thema (Name, Pfad oder ID); parent='none' (oder 0) macht es zu einem Thema der obersten Ebene. Ein Thema kann nicht unter sich selbst oder eines seiner Unterthemen verschoben werden. categories ERSETZT die Sichtbarkeits-Kategorien vollständig (Namen oder IDs, nicht leer).\n\n" +
        "Existiert der neue Name auf der Zielebene bereits, kommt der Fehler 'duplicate' mit den bestehenden Einträgen.\n\n" +
        "Ablauf: Thema sperren, aktuellen Stand lesen, Änderungen übernehmen, speichern und IMMER wieder entsperren (auch bei Fehlern). Danach wird nachgelesen: Ist eine Änderung nicht angekommen, kommt der Fehler 'update_not_applied' mit fields_not_applied statt ok. Die Rückgabe enthält status='updated', id, name, path, parent_ref, category_refs und updated_fields; der Themenkatalog wird aktualisiert.")]
    [ToolPolicy(Config = true)]
    public async Task<object> UpdateTopic(JsonElement topic, string? name = null, JsonElement? parent = null, JsonElement[]? categories = null, string? description = null)
    {
        // An empty categories list reaches the service as a zero-length array, not null, so
        // omitted and empty stay distinguishable there. The description asks callers for a
        // non-empty list.
        return await assignmentService.UpdateTopicAsync(
            topic,
            name,
            parent,
            categories?.Cast<object?>().ToArray(),
            description);
    }

    /// <summary>
    /// delete_topic carries both Config and Destructive. The description asks the calling model for
    /// the user's confirmation, but this method does not enforce it; it forwards the identifier
    /// directly.
    /// </summary>
    [McpServerTool(Name = "delete_topic")]
    [Description(
        "Löscht ein Thema (Topic) endgültig.\n\n" +
        "Vor dem Aufruf Name/Pfad und ID anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. topic ist Pflicht (Name, vollständiger Pfad oder ID).\n\n" +
        "Hat das Thema Unterthemen, wird NICHT gelöscht, sondern der Fehler 'has_subtopics' mit der Liste der Unterthemen geliefert — erst diese löschen oder mit update_topic verschieben.\n\n" +
        "Ablauf: sperren, löschen, entsperren. Danach wird geprüft, ob das Thema wirklich weg ist; existiert es weiter, kommt der Fehler 'delete_not_performed' statt ok. Die Rückgabe enthält status='deleted', id, name und path; der Themenkatalog wird aktualisiert.")]
    [ToolPolicy(Config = true, Destructive = true)]
    public async Task<object> DeleteTopic(JsonElement topic)
    {
        // Only the topic identifier is forwarded. The subtopic check and the follow-up existence
        // check described for this tool are left to DeleteTopicAsync.
        return await assignmentService.DeleteTopicAsync(topic);
    }

    /// <summary>
    /// color selects the label to change and new_color carries its new value. Both are JsonElement
    /// values, so a swap between them would still compile and would be caught only by the service's
    /// lookup.
    /// </summary>
    [McpServerTool(Name = "update_color")]
    [Description(
        "Ändert eine bestehende Kennzeichnung (Color-Label): Name, Farbe, Sichtbarkeits-Kategorien und/oder Beschreibung.\n\n" +
        "color ist Pflicht und bezeichnet die ZU ÄNDERNDE Kennzeichnung (Name oder ID, siehe list_colors). Die neue Farbe kommt in new_color (Hex #RRGGBB/#RGB, r,g,b bzw. rgb(r,g,b), Farbname wie rot/gruen/blau/orange oder BGR-Integer). Nur übergebene Felder werden geändert. categories ERSETZT die Sichtbarkeits-Kategorien vollständig (Namen oder IDs, nicht leer).\n\n" +
        "Existiert der neue Name bereits bei einer anderen Kennzeichnung, kommt der Fehler 'duplicate'.\n\n" +
        "Ablauf: Kennzeichnung sperren, aktuellen Stand lesen, Änderungen übernehmen, speichern und IMMER wieder entsperren (auch bei Fehlern). Danach wird nachgelesen: Ist eine Änderung nicht angekommen, kommt der Fehler 'update_not_applied' mit fields_not_applied statt ok. Die Rückgabe enthält status='updated', id, name, color, code, category_refs und updated_fields; der Farbkatalog wird aktualisiert.")]
    [ToolPolicy(Config = true)]
    public async Task<object> UpdateColor(JsonElement color, string? name = null, JsonElement? new_color = null, JsonElement[]? categories = null, string? description = null)
    {
        // The arguments are passed in the order color, name, new_color, categories, description.
        // categories goes through the same null-preserving conversion to object?[] as in the other
        // catalog tools.
        return await assignmentService.UpdateColorAsync(
            color,
            name,
            new_color,
            categories?.Cast<object?>().ToArray(),
            description);
    }

    /// <summary>
    /// Like delete_topic, delete_color takes only the identifier and carries both Config and
    /// Destructive. The confirmation step in the description is again not enforced in code.
    /// </summary>
    [McpServerTool(Name = "delete_color")]
    [Description(
        "Löscht eine Kennzeichnung (Color-Label) endgültig.\n\n" +
        "Vor dem Aufruf Name und ID anzeigen und eine ausdrückliche Bestätigung des Nutzers einholen. color ist Pflicht (Name oder ID).\n\n" +
        "Ablauf: sperren, löschen, entsperren. Danach wird geprüft, ob die Kennzeichnung wirklich weg ist; existiert sie weiter, kommt der Fehler 'delete_not_performed' statt ok. Die Rückgabe enthält status='deleted', id, name und color; der Farbkatalog wird aktualisiert.")]
    [ToolPolicy(Config = true, Destructive = true)]
    public async Task<object> DeleteColor(JsonElement color)
    {
        // The result of DeleteColorAsync is awaited and returned unchanged, like every other tool
        // in this class.
        return await assignmentService.DeleteColorAsync(color);
    }

    /// <summary>
    /// A non-null item_ids array, even an empty one, takes precedence over item_id. item_id is used
    /// only when item_ids is null, and when both are null the result is an empty array rather than
    /// null. Examples: (5, null) gives [5]; (5, [7, 8]) gives [7, 8], dropping 5; (5, []) gives [];
    /// (null, null) gives []. The client's array is returned as the same instance, with its order
    /// and any duplicates kept.
    /// </summary>
    private static long[] ItemIds(long? itemId, long[]? itemIds)
        => itemIds ?? (itemId is null ? [] : [itemId.Value]);
}
