/*
 * Exposes five Model Context Protocol tools for communication items and hands each call to one of
 * three injected services. Each tool method packs its arguments, either into a request record or
 * as plain arguments, and awaits the service. The methods perform no checks of their own and
 * return whatever object the service produces. CommunicationToolMetadata holds the German tool
 * descriptions used by the Description attributes and one JSON schema per tool, keyed by the same
 * names as the McpServerTool attributes. Parameter names, description texts and schema properties
 * describe one contract, so a changed parameter needs matching edits in all three places.
 */
using System.ComponentModel;
using System.Text.Json;
using Greyhound.Mcp.Services;
using ModelContextProtocol.Server;

namespace Greyhound.Mcp.Tools.Communication;

/// <summary>
/// The attribute marks the class as a container of tools whose public McpServerTool methods become
/// callable. The class holds no state besides the three service references set in the constructor.
/// </summary>
[McpServerToolType]
public sealed class CommunicationCapabilityTools
{
    /// <summary>
    /// Backs set_item_question_ex, create_item and delete_item_permanent.
    /// </summary>
    private readonly CommunicationService _communicationService;
    /// <summary>
    /// Used only by update_draft.
    /// </summary>
    private readonly DraftService _draftService;
    /// <summary>
    /// Used only by update_item, which passes plain arguments instead of a request record.
    /// </summary>
    private readonly ItemContentService _itemContentService;

    /// <summary>
    /// Assigns the three services as given, with no null checks, so a null service surfaces only
    /// when a tool that uses it is called.
    /// </summary>
    public CommunicationCapabilityTools(
        CommunicationService communicationService,
        DraftService draftService,
        ItemContentService itemContentService)
    {
        _communicationService = communicationService;
        _draftService = draftService;
        _itemContentService = itemContentService;
    }

    /// <summary>
    /// The Name is the string clients call the tool by and the key of its entry in
    /// CommunicationToolMetadata.Schemas. ToolPolicy(Send = true) is shared with create_item, while
    /// the two update tools use ToolPolicy without arguments and delete_item_permanent uses
    /// Destructive = true.
    /// </summary>
    [McpServerTool(Name = "set_item_question_ex")]
    [Description(
        CommunicationToolMetadata.SetItemQuestionExDescription)]
    [ToolPolicy(Send = true)]
    public async Task<object> SetItemQuestion(
        long item_id,
        JsonElement? topic = null,
        JsonElement? color = null,
        long? text_block_ref = null,
        string? remark = null)
    {
        // topic and color stay raw JsonElement values because the schema allows either a name
        // string or an integer ID, and they are forwarded unconverted. Both have the type
        // JsonElement?, so swapping them in this positional call would compile and silently
        // exchange the two assignments.
        return await _communicationService.SetItemQuestionExAsync(new ReplyToItemRequest(item_id, topic, color, text_block_ref, remark));
    }

    /// <summary>
    /// Only kind, subject and group lack defaults, matching the three required properties of the
    /// create_item schema. Omitted optional arguments arrive as null or false, and priority arrives
    /// as "normal".
    /// </summary>
    [McpServerTool(Name = "create_item")]
    [Description(
        CommunicationToolMetadata.CreateItemDescription)]
    [ToolPolicy(Send = true)]
    public async Task<object> CreateItem(
        string kind,
        string subject,
        JsonElement group,
        string? body_text = null,
        string? body_html = null,
        string[]? recipients = null,
        JsonElement? topic = null,
        JsonElement? user = null,
        string priority = "normal",
        long? reply_to_item_id = null,
        bool waiting = false,
        bool draft = false,
        JsonElement? template = null,
        string[]? attachment_paths = null,
        Dictionary<string, string>? user_fields = null,
        string? direction = null,
        string? sender = null)
    {
        // These arguments are positional and several neighbours share a type: kind and subject,
        // body_text and body_html, and direction and sender are all strings. A reordering the
        // compiler accepts would still mix up their values, so keep this list aligned with the
        // CreateCommunicationItemRequest constructor.
        // The default priority "normal" mirrors the schema's stated standard. Change the two
        // together.
        return await _communicationService.CreateItemAsync(new CreateCommunicationItemRequest(
            kind,
            subject,
            group,
            body_text,
            body_html,
            recipients,
            topic,
            user,
            priority,
            reply_to_item_id,
            waiting,
            draft,
            template,
            attachment_paths,
            user_fields,
            direction,
            sender));
    }

    /// <summary>
    /// Every field but item_id defaults to null, and the tool description says fields not passed
    /// stay unchanged. Unlike create_item, group and topic are typed as string here, matching the
    /// string-only properties in the update_draft schema.
    /// </summary>
    [McpServerTool(Name = "update_draft")]
    [Description(
        CommunicationToolMetadata.UpdateDraftDescription)]
    [ToolPolicy]
    public async Task<object> UpdateDraft(
        long item_id,
        string? subject = null,
        string? body_html = null,
        string? body_text = null,
        string[]? recipients = null,
        string? group = null,
        string? topic = null,
        string? priority = null,
        JsonElement? template = null,
        Dictionary<string, string>? user_fields = null,
        string? source_html = null)
    {
        // The record is built positionally. subject, body_html and body_text are three adjacent
        // strings, and group, topic and priority are three more, so the order must match the
        // UpdateDraftRequest constructor exactly. Here body_html comes before body_text, the
        // reverse of create_item, and source_html comes last.
        return await _draftService.UpdateDraftAsync(new UpdateDraftRequest(item_id, subject, body_html, body_text, recipients, group, topic, priority, template, user_fields, source_html));
    }

    /// <summary>
    /// Narrower than update_draft: there are no recipients, group, topic, priority or template
    /// parameters, because the description sends those assignments to their own setter tools.
    /// </summary>
    [McpServerTool(Name = "update_item")]
    [Description(
        CommunicationToolMetadata.UpdateItemDescription)]
    [ToolPolicy]
    public async Task<object> UpdateItem(
        long item_id,
        string? subject = null,
        string? body_html = null,
        string? body_text = null,
        Dictionary<string, string>? user_fields = null)
    {
        // Passes arguments directly rather than through a request record. subject, body_html and
        // body_text are consecutive strings, so their order must follow the parameter list of
        // UpdateItemAsync.
        return await _itemContentService.UpdateItemAsync(item_id, subject, body_html, body_text, user_fields);
    }

    /// <summary>
    /// The only tool marked Destructive = true. Its description asks for the subject and ID to be
    /// shown and for explicit approval before the call, but this method forwards the ID without any
    /// confirmation step.
    /// </summary>
    [McpServerTool(Name = "delete_item_permanent")]
    [Description(
        CommunicationToolMetadata.DeleteItemPermanentDescription)]
    [ToolPolicy(Destructive = true)]
    public async Task<object> DeleteItemPermanent(long item_id)
    {
        return await _communicationService.DeleteItemPermanentAsync(item_id);
    }
}

/// <summary>
/// Description attributes accept only compile-time constants, which is why the texts are const
/// strings. The schemas cannot be const, so they live in a static property instead.
/// </summary>
public static class CommunicationToolMetadata
{
    /// <summary>
    /// German text read by the calling model. It limits the tool to incoming message items and
    /// tells the model to report a rejection to the user instead of retrying with the same item.
    /// </summary>
    public const string SetItemQuestionExDescription =
        "Markiert ein eingehendes GREYHOUND-Item als beantwortet (Status: question).\n\n" +
        "ANTWORT-FLOW: Wenn eine ausgehende Antwort (isAnswer) erstellt wurde, muss das eingehende " +
        "Item mit diesem Tool als 'beantwortet' markiert werden. Das ist der korrekte Workflow — " +
        "nicht set_item_state mit 'question'.\n\n" +
        "Thema und Kennzeichnung sollten identisch zur ausgehenden Antwort gesetzt werden, damit " +
        "beide Items konsistent klassifiziert sind.\n\n" +
        "NUR FÜR EINGEHENDE NACHRICHTEN-ITEMS:\n" +
        "'Eingehend' meint ein empfangenes Kommunikations-Item (kind: email, fax, letter, message, " +
        "call) mit eingehender Richtung. note, task, appointment, contact und file haben keine " +
        "Richtung und damit auch kein 'eingehend' — GREYHOUND lehnt den Aufruf dort ab. Den Fehler " +
        "NICHT mit demselben Item wiederholen, sondern dem Nutzer melden.";

    /// <summary>
    /// The recipients rule stated here is enforced in the allOf of the create_item schema. Its
    /// first branch requires at least one recipient for email, fax, letter and message unless draft
    /// is true. Because JSON Schema ignores absent properties inside an if, {"kind":"email"} still
    /// requires recipients. The second branch handles call. {"kind":"call","direction":"incoming"}
    /// matches the if and needs no recipients. {"kind":"call"} fails the if because direction is
    /// required there, so it falls to the else and, with draft absent, requires recipients like an
    /// outgoing call.
    /// </summary>
    public const string CreateItemDescription =
        "Erstellt ein neues GREYHOUND-Element (E-Mail, Task, Notiz etc.).\n\n" +
        "Element-Typen (kind): email, fax, letter, message, call, appointment, task, note, contact, file\n\n" +
        "user_fields: Objekt mit Benutzerfeldnamen oder numerischen IDs als Schluessel und String-Werten, wie bei set_item_userfields. Wird direkt beim Erstellen gespeichert.\n\n" +
        "Nachrichtenelemente (email, fax, letter, message, call) benötigen mindestens eine Empfängeradresse in recipients (Ausnahmen: ein Entwurf mit draft=True darf ohne Empfänger angelegt werden, und die eingehende Telefonnotiz, siehe unten).\n\n" +
        "Telefonnotizen (kind=call): direction='incoming' für einen angenommenen Anruf, direction='outgoing' (Standard) für einen selbst geführten Anruf. sender ist der Absender der Telefonnotiz als Name und/oder Telefonnummer: bei eingehenden Anrufen der Anrufer, bei ausgehenden der eigene Gesprächsteilnehmer (der Gesprächspartner steht dann in recipients). Eine eingehende Telefonnotiz wird nicht versendet, recipients ist optional und draft ist nicht erlaubt. direction und sender gelten nur für kind=call.\n\n" +
        "Antwort-Flow: reply_to_item_id setzen → Element erhält Status 'isAnswer' und dieselbe Vorgangsnummer wie das eingehende Element. Danach das eingehende Element mit set_item_question_ex auf 'isQuestion' setzen.\n\n" +
        "Thema kann je nach Gruppe Pflicht sein. Wenn das Erstellen fehlschlägt, enthält die Antwort einen Hinweis ('topic_required: true') und das Element muss mit topic erneut erstellt werden.\n\n" +
        "Versand-Steuerung: draft=True erstellt einen Entwurf (wird NICHT versendet). waiting=True hält die Nachricht zurück (Review-Modus, manuelle Freigabe). Beide Flags können kombiniert werden.";

    /// <summary>
    /// States that only drafts can change, that omitted fields stay unchanged, and that source_html
    /// cannot be combined with body_html or body_text. UpdateDraft checks none of these itself, so
    /// the text depends on what UpdateDraftAsync does.
    /// </summary>
    public const string UpdateDraftDescription =
        "Aktualisiert einen bestehenden GREYHOUND-Entwurf (Status: isDraft).\n\n" +
        "Nur Items im Status 'draft' koennen veraendert werden - Items in anderen Status (open, new, done etc.) sind unveraenderbar.\n\n" +
        "Aktualisierbare Felder: Betreff, Body (HTML oder Text), Quelltext (source_html), Empfaenger, Gruppe, Thema, Prioritaet, Vorlage, user_fields. Nicht uebergebene Felder bleiben unveraendert.\n\n" +
        "user_fields: Objekt mit Benutzerfeldnamen oder numerischen IDs als Schluessel und String-Werten, wie bei set_item_userfields. Nur angegebene Benutzerfelder werden geaendert; ein leerer String leert den Wert.\n\n" +
        "Quelltext: source_html schreibt den Quelltext 1:1 nach EditorData - ohne Editor-Geruest und ohne Signatur, Inline-Skripte und Platzhalter bleiben erhalten. Er ist nicht mit body_html/body_text kombinierbar. Zum Lesen get_item(include_source=true) verwenden; der normale Body ist die gerenderte Fassung.\n\n" +
        "Typischer Flow: create_item(draft=True) -> update_draft -> Versand in GREYHOUND.";

    /// <summary>
    /// Limits update_item to notes and describes a type check before the lock, then read, lock,
    /// full put and unlock. UpdateItem only forwards its arguments, so keep this text in step with
    /// what UpdateItemAsync does.
    /// </summary>
    public const string UpdateItemDescription =
        "Aktualisiert den Item-eigenen Inhalt einer bestehenden Notiz: Betreff (subject), Text (body_html " +
        "oder body_text) und user_fields. Mindestens subject, body_html/body_text oder ein Benutzerfeld " +
        "muss angegeben werden; nur die übergebenen Felder werden geändert. body_html wird bevorzugt, " +
        "body_text ist der Klartext-Fallback.\n\n" +
        "user_fields: Objekt mit Benutzerfeldnamen oder numerischen IDs als Schluessel und String-Werten, " +
        "wie bei set_item_userfields. Nur angegebene Benutzerfelder werden geaendert; ein leerer String leert den Wert.\n\n" +
        "NUR Item-Inhalt: Referenzierte Zuweisungen wie Gruppe, Bearbeiter, Thema, Kennzeichnung, " +
        "Priorität und Status gehören NICHT hierher. Dafür die jeweiligen Setter verwenden, z.B. " +
        "set_item_group, set_item_user, set_item_topic, set_item_color oder set_item_state.\n\n" +
        "Unterstützt wird aktuell nur kind=note. Nachrichten-Elemente (email, fax, letter, message, call) " +
        "sind nach dem Erstellen unveränderbar; nur Entwürfe lassen sich mit update_draft ändern. Aufgabe, " +
        "Termin, Kontakt und Datei werden derzeit nicht unterstützt und liefern eine klare Fehlermeldung.\n\n" +
        "Der Typ wird vor dem Lock geprüft, damit nicht bearbeitbare Items nicht gesperrt werden. Für " +
        "Notizen erfolgt Read, Lock, vollständiges Update via RpcItems_Put und garantiertes Unlock. Die " +
        "Rückgabe enthält ok, item_id, kind='note' und updated_fields.";

    /// <summary>
    /// Steers the model toward set_item_trash, which is reversible, for ordinary deletion requests.
    /// It reserves this tool for an explicit request for permanent deletion that is followed by
    /// user approval.
    /// </summary>
    public const string DeleteItemPermanentDescription =
        "Löscht ein GREYHOUND-Item ENDGÜLTIG und UNWIDERRUFLICH.\n\n" +
        "⚠️ ACHTUNG: Diese Operation kann nicht rückgängig gemacht werden. " +
        "Das Item ist danach nicht mehr wiederherstellbar.\n\n" +
        "WICHTIG — Sprachgebrauch: Wenn ein Nutzer 'löschen' sagt, ist in der Regel " +
        "set_item_trash gemeint (Papierkorb, reversibel). Dieses Tool NUR aufrufen wenn " +
        "explizit 'endgültig löschen', 'permanent löschen', 'unwiderruflich löschen' oder " +
        "ähnliches verlangt wird.\n\n" +
        "Vor dem Ausführen immer den Betreff und die ID zur Bestätigung anzeigen und eine " +
        "explizite Freigabe vom Nutzer einholen.";

    /// <summary>
    /// Keys equal the McpServerTool names and are compared ordinally and case-sensitively, so
    /// "Create_Item" finds nothing. Each literal is parsed once in the static initializer, and
    /// Clone() gives a root element that remains usable independently of its JsonDocument. A
    /// malformed literal throws when the type initializer runs, on first access to Schemas, not at
    /// compile time. Reading the const descriptions does not trigger it, because constants are
    /// inlined.
    /// </summary>
    public static IReadOnlyDictionary<string, JsonElement> Schemas { get; } = new Dictionary<string, JsonElement>(StringComparer.Ordinal)
    {
        ["set_item_question_ex"] = JsonDocument.Parse("""
            {"type":"object","required":["item_id"],"properties":{"item_id":{"type":"integer","description":"ID des eingehenden Items"},"topic":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Thema (Name oder ID) — empfohlen, identisch zur Antwort"},"color":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Kennzeichnung (Name oder ID) — optional"},"text_block_ref":{"type":"integer","description":"Textbaustein-Referenz (optional)"},"remark":{"type":"string","description":"Optionaler Kommentar"}}}
            """).RootElement.Clone(),
        ["create_item"] = JsonDocument.Parse("""
            {"type":"object","required":["kind","subject","group"],"properties":{"kind":{"type":"string","enum":["email","fax","letter","message","call","appointment","task","note","contact","file"],"description":"Element-Typ"},"subject":{"type":"string","description":"Betreff — immer Pflicht"},"group":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Gruppe (Name oder ID) — bestimmt Absender bei ausgehenden E-Mails, nicht verhandelbar"},"body_text":{"type":"string","description":"Inhalt als Klartext (optional). Wird ohne body_html automatisch in HTML umgewandelt (escaped, Zeilenumbrüche als <br>)."},"body_html":{"type":"string","description":"Inhalt als HTML (optional, wird bevorzugt wenn angegeben)"},"recipients":{"type":"array","items":{"type":"string"},"description":"Empfängeradressen — Pflicht bei Nachrichtenelementen (email, fax, letter, message, call); bei Entwurf (draft=true) und bei eingehender Telefonnotiz (direction='incoming') optional"},"topic":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Thema (Name oder ID) — kann je nach Gruppe Pflicht sein"},"user":{"oneOf":[{"type":"string"},{"type":"integer"}],"description":"Bearbeiter (Name oder ID). NICHT angeben → Default = aktueller angemeldeter Benutzer (wie im Client: ein neu erstelltes Element gehört dem angemeldeten User). Ein bestimmter Bearbeiter wird per Name oder ID gesetzt."},"priority":{"type":"string","enum":["lowest","low","normal","high","highest"],"description":"Priorität — Standard: normal"},"reply_to_item_id":{"type":"integer","description":"ID des eingehenden Elements, auf das geantwortet wird. Setzt Status 'isAnswer' und übernimmt die Vorgangsnummer."},"waiting":{"type":"boolean","default":false,"description":"true = setzt das waiting-Flag (Bit 5): Kommunikationsserver hält die Nachricht zurück bis zur manuellen Freigabe in der GUI. Typisch für Review-Workflows, z.B. wenn ein Teamleiter ausgehende Nachrichten eines neuen Mitarbeiters vor dem Versand prüfen soll."},"draft":{"type":"boolean","default":false,"description":"true = Element als ENTWURF erstellen: die Nachricht wird NICHT versendet und bleibt liegen, bis sie manuell abgeschickt wird. Das ist der Modus für 'erstellen, aber noch nicht senden'. Default (false) versendet Nachrichtenelemente (email/fax/letter/message/call) direkt. Kombinierbar mit reply_to_item_id (Antwort-Entwurf)."},"template":{"description":"Vorlage (Layout/Rendering). Drei Fälle: NICHT angeben → Standard-Vorlage der Gruppe wird verwendet (Normalfall). 'none' (oder 0) → KEINE Vorlage, wie 'keine Vorlage' im GREYHOUND-Client. Vorlagen-ID oder exakter Vorlagenname → diese Vorlage; sie wird gegen die für Gruppe + Kind verfügbaren Vorlagen geprüft (unbekannte Vorlage → Fehler mit Auswahlliste). Nur setzen, wenn der Nutzer explizit eine andere oder keine Vorlage wünscht."},"attachment_paths":{"type":"array","items":{"type":"string"},"description":"Optionale Liste von absoluten Dateipfaden, die als Anhänge hinzugefügt werden sollen. Jede Datei muss auf dem Server zugänglich sein. Der MIME-Typ wird automatisch aus der Dateiendung ermittelt. Wenn Anhänge angegeben werden, wird das Item zunächst gesperrt erstellt, die Anhänge werden hochgeladen, und erst nach dem Unlock versendet der Kommunikationsserver die Nachricht."},"user_fields":{"type":"object","additionalProperties":{"type":"string"},"description":"Benutzerfelder als Name/ID-zu-String-Zuordnung, wie bei set_item_userfields. Nicht angegebene Felder bleiben unveraendert; ein leerer String leert den Wert."},"direction":{"type":"string","enum":["incoming","outgoing"],"description":"Nur kind=call: Richtung der Telefonnotiz. 'incoming' = angenommener Anruf (wird nicht versendet, recipients optional, kein draft), 'outgoing' = selbst geführter Anruf. Standard: outgoing"},"sender":{"type":"string","description":"Nur kind=call: Absender der Telefonnotiz als Name und/oder Telefonnummer, z.B. 'Max Schmidt +49 30 123456'. Bei eingehenden Anrufen der Anrufer."}},"allOf":[{"if":{"properties":{"kind":{"enum":["email","fax","letter","message"]},"draft":{"const":false}}},"then":{"required":["recipients"],"properties":{"recipients":{"minItems":1}}}},{"if":{"properties":{"kind":{"const":"call"},"direction":{"const":"incoming"}},"required":["direction"]},"else":{"if":{"properties":{"kind":{"const":"call"},"draft":{"const":false}}},"then":{"required":["recipients"],"properties":{"recipients":{"minItems":1}}}}}]}
            """).RootElement.Clone(),
        ["update_draft"] = JsonDocument.Parse("""
            {"type":"object","required":["item_id"],"properties":{"item_id":{"type":"integer","description":"ID des zu aktualisierenden Entwurfs"},"subject":{"type":"string","description":"Neuer Betreff"},"body_html":{"type":"string","description":"Neuer Body als HTML"},"body_text":{"type":"string","description":"Neuer Body als Klartext (Fallback wenn kein HTML). Wird automatisch in HTML umgewandelt (escaped, Zeilenumbrüche als <br>)."},"source_html":{"type":"string","description":"Quelltext 1:1 nach EditorData schreiben (ohne Editor-Gerüst, ohne Signatur), z.B. der mit get_item(include_source=true) gelesene und geänderte Quelltext. Nicht kombinierbar mit body_html/body_text."},"recipients":{"type":"array","items":{"type":"string"},"description":"Neue Empfaengerliste (ersetzt bisherige vollstaendig)"},"group":{"type":"string","description":"Neue Gruppe (Name oder ID)"},"topic":{"type":"string","description":"Neues Thema (Name oder ID)"},"priority":{"type":"string","enum":["lowest","low","normal","high","highest"],"description":"Neue Prioritaet"},"template":{"description":"Neue Vorlage. 'none' (oder 0) → keine Vorlage; Vorlagen-ID oder exakter Name → diese Vorlage (validiert gegen die fuer Gruppe + Kind verfuegbaren). Nicht angeben = unveraendert. Bei gleichzeitigem Gruppenwechsel wird gegen die NEUE Gruppe geprueft."},"user_fields":{"type":"object","additionalProperties":{"type":"string"},"description":"Benutzerfelder als Name/ID-zu-String-Zuordnung, wie bei set_item_userfields. Nicht angegebene Felder bleiben unveraendert; ein leerer String leert den Wert."}}}
            """).RootElement.Clone(),
        ["update_item"] = JsonDocument.Parse("""
            {"type":"object","required":["item_id"],"properties":{"item_id":{"type":"integer"},"subject":{"type":"string"},"body_html":{"type":"string"},"body_text":{"type":"string"},"user_fields":{"type":"object","additionalProperties":{"type":"string"},"description":"Benutzerfelder als Name/ID-zu-String-Zuordnung, wie bei set_item_userfields. Nicht angegebene Felder bleiben unveraendert; ein leerer String leert den Wert."}}}
            """).RootElement.Clone(),
        ["delete_item_permanent"] = JsonDocument.Parse("""
            {"type":"object","required":["item_id"],"properties":{"item_id":{"type":"integer","description":"ID des endgültig zu löschenden Items"}}}
            """).RootElement.Clone()
    };
}
