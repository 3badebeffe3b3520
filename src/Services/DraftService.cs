/*
 * Updates a stored draft item. It checks the id, the tool policy and the request first, then locks
 * the item and reads it. Requested changes are laid over a copy of the stored fields, and the
 * whole record is written back. The lock is released in a finally block. Group and topic
 * references are resolved through the catalog before merging, and the template is checked against
 * the group and kind the draft will have after the update. A body change goes either through
 * ApplyBody, for HTML or plain text, or through ApplySource, for raw editor data, never both.
 * After a successful write that touched the body, the item is read again to confirm the body was
 * kept.
 */
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Enrichment;
using Greyhound.Mcp.GreyhoundLib.Items;
using Greyhound.Mcp.Server;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Every field except ItemId is optional; a null field leaves the stored value unchanged because
/// Merge skips nulls. Group, Topic, Priority and Template are untyped and are only turned into
/// backend values while the update runs.
/// </summary>
public sealed record UpdateDraftRequest(
    long ItemId,
    string? Subject = null,
    string? BodyHtml = null,
    string? BodyText = null,
    IReadOnlyList<string>? Recipients = null,
    object? Group = null,
    object? Topic = null,
    object? Priority = null,
    object? Template = null,
    IReadOnlyDictionary<string, string>? UserFields = null,
    string? SourceHtml = null);

/// <summary>Service für die Entwurfswerkzeuge.</summary>
public sealed class DraftService(IDraftClient draftClient, IItemLockClient lockClient, ToolAccessPolicy policy, ReferenceCatalogAccessor? catalog = null)
{
    private readonly IDraftClient _client = draftClient;
    private readonly IItemLockClient _lockClient = lockClient;
    private readonly ToolAccessPolicy _policy = policy;
    /// <summary>
    /// Falls back to a fresh accessor when none is injected, so the catalog-dependent steps always
    /// have one.
    /// </summary>
    private readonly ReferenceCatalogAccessor catalog = catalog ?? new ReferenceCatalogAccessor();
    /// <summary>
    /// Built from the draft client's Template member and used to resolve the requested template
    /// against the target group and kind.
    /// </summary>
    private readonly TemplateNameResolver templateResolver = new(draftClient.Template);
    /// <summary>
    /// Added to the result when a source write stored editor data but the read-back shows no
    /// visible rendered view.
    /// </summary>
    private const string RenderedViewEmptyHint =
        "The source was stored 1:1 (body_verified is false because no visible content was rendered from it). " +
        "This is expected for scripts and placeholders that render empty; a fragment without <html><body> is " +
        "not rendered, so wrap it in a complete HTML document if the mail should show text.";

    /// <summary>Ändert einen Entwurf und prüft nach dem Schreiben, ob der Body gespeichert wurde.</summary>
    public async Task<IReadOnlyDictionary<string, object?>> UpdateDraftAsync(UpdateDraftRequest request, CancellationToken cancellationToken = default)
    {
        // The id and policy checks run before the lock is taken, so a refused call never locks the
        // item.
        ServiceExecutionRules.RequirePositiveItemId(request.ItemId);
        if (ServiceExecutionRules.CheckPolicy(_policy, "update_draft", false) is { } policyBlocked) return policyBlocked;

        // Source validation also happens before locking, so a conflicting or blank source_html
        // never touches the backend.
        if (ValidateSource(request) is { } sourceInvalid) return sourceInvalid;

        // Every return inside the try block, including the not-a-draft error, still reaches the
        // unlock in finally.
        _ = await _lockClient.Item.LockAsync(request.ItemId, cancellationToken).AsDictionaryAsync();
        try
        {
            var item = await _client.Item.GetAsync(request.ItemId, markAsReading: false, cancellationToken).AsNormalizedDictionaryAsync();
            // A missing or unparsable State makes TryState return false, so such items are
            // rejected like non-drafts.
            if (!TryState(item, out var state) || state != (int)RpcItemState.Draft)
                return ErrorPayloads.General("update_draft", $"Item {request.ItemId} ist kein Entwurf und kann nicht mit update_draft geändert werden.",
                    "Nur Items mit Status draft können mit update_draft geändert werden.");

            // The full stored record is copied and sent back, so fields the request does not name
            // keep their current values.
            var merged = new Dictionary<string, object?>(item, StringComparer.Ordinal);
            Merge(merged, "Subject", request.Subject);
            var resolvedGroup = request.Group is null ? null : ServiceExecutionRules.ResolveCatalogReference("group", request.Group, this.catalog);
            // A blank topic becomes 0L, which clears the topic reference; a blank group gets no
            // such case and goes to the resolver.
            var resolvedTopic = request.Topic is null
                ? null
                : string.IsNullOrWhiteSpace(request.Topic.ToString()) ? 0L : ServiceExecutionRules.ResolveCatalogReference("topic", request.Topic, this.catalog);
            Merge(merged, "Recipients", BackendItemPayload.ToAddressList(request.Recipients));
            Merge(merged, "GroupRef", resolvedGroup);
            Merge(merged, "TopicRef", resolvedTopic);
            // Eine neue Zuordnung verwirft die alten Anzeigenamen, sonst zeigt der Editor inkonsistente Werte.
            if (resolvedGroup is not null) { merged.Remove("GroupName"); merged.Remove("GroupPath"); }
            if (resolvedTopic is not null) { merged.Remove("TopicName"); merged.Remove("TopicPath"); }
            // Priority is passed to PriorityValues.ToBackendValue as text; a null ToString result
            // becomes an empty string.
            var newPriority = request.Priority is null ? null : (object)PriorityValues.ToBackendValue(request.Priority.ToString() ?? "");
            Merge(merged, "Priority", newPriority);

            // Ein neu gegebenes Template wird gegen die ZIEL-Gruppe und -Art geprueft, nicht gegen die alte.
            var resolution = await templateResolver.ResolveAsync(
                "update_draft", request.Template, TargetGroupId(merged, resolvedGroup), GetKind(merged), cancellationToken);
            // A template that does not fit the target group or kind aborts before any write, and
            // the finally block still unlocks.
            if (resolution.Error is not null) return resolution.Error;
            Merge(merged, "TemplateRef", resolution.Template);

            // User fields are merged into the stored ones through
            // BackendItemPayload.MergeUserFields rather than replacing the whole set.
            if (request.UserFields is not null)
                merged["UserFields"] = BackendItemPayload.MergeUserFields(merged.GetValueOrDefault("UserFields"), request.UserFields, this.catalog);

            // For a kind without a body property, body_html and body_text are skipped without an
            // error. Only source_html reports that case, in the branch below.
            if ((request.BodyHtml is not null || request.BodyText is not null) && BackendItemPayload.BodyPropertyForKind(GetKind(merged)) is { } property)
                ApplyBody(merged, property, request.BodyHtml, request.BodyText);

            if (request.SourceHtml is not null)
            {
                if (BackendItemPayload.BodyPropertyForKind(GetKind(merged)) is not { } sourceProperty)
                    return ErrorPayloads.General(
                        "update_draft",
                        $"Item {request.ItemId} has an item type without editor data; source_html cannot be written.",
                        "Use source_html only for drafts of an item type with a body, such as email or letter.");

                ApplySource(merged, sourceProperty, request.SourceHtml);
            }

            // Set after all merges so the written id is always the requested one, whatever the
            // read record held.
            merged["ID"] = request.ItemId;

            var response = await _client.Item.PutAsync(BackendResponse.AsApiPayload(merged), cancellationToken).AsDictionaryAsync();
            // The success result is built before verification, and the verification below may
            // still replace it with an error.
            var result = MutationResult.Success(response, new[] { request.ItemId });
            // The check runs only when the request touched the body and the response carries no
            // "error" key.
            if ((request.BodyHtml is not null || request.BodyText is not null || request.SourceHtml is not null) && !response.ContainsKey("error"))
            {
                // Der Editorinhalt reicht nicht: Bleibt der angezeigte Archiv-/Vorschaubody leer, ist der
                // Entwurf unvollstaendig. Ein Quell-Schreibzugriff prueft den
                // gerenderten Body der Quellart, ohne verbatim gespeicherte Scripts oder Platzhalter als
                // leere Antwort zu werten.
                // Die Pruefung gilt nur im Erfolgsfall: Ein Fehler-Envelope traegt keinen Body und ist
                // bereits verstaendlich erklaert.
                var renderedSourceProperty = request.SourceHtml is null ? null : BackendItemPayload.BodyPropertyForKind(GetKind(merged));
                // Persisted is null when the re-read fails. In that case neither the error branch
                // nor the flags below apply, and the plain success result is returned.
                var (bodyPersisted, renderedViewEmpty) = await VerifyBodyAsync(request.ItemId, renderedSourceProperty, cancellationToken);
                if (bodyPersisted == false)
                {
                    var error = ErrorPayloads.General(
                        "update_draft",
                        $"Draft {request.ItemId} was saved, but GREYHOUND did not store the body content.",
                        request.SourceHtml is null
                            ? $"Check item {request.ItemId} with get_item and retry with body_html."
                            : $"Check item {request.ItemId} with get_item(include_source=true) and retry with source_html.");
                    // Overwrites the general error code so callers can tell a saved draft with a
                    // lost body from a failed save.
                    error["error"] = "body_not_persisted";
                    error["item_id"] = request.ItemId;
                    return error;
                }

                // The result is only extended when MutationResult.Success returned a mutable
                // dictionary.
                if (bodyPersisted is not null && result is IDictionary<string, object?> mutable)
                {
                    // Example: source_html is written, editor data comes back and no view is
                    // rendered, giving (true, true). Then body_verified is false,
                    // rendered_view_empty is true and the hint is added.
                    mutable["body_verified"] = bodyPersisted.Value && !renderedViewEmpty;
                    if (renderedViewEmpty)
                    {
                        mutable["rendered_view_empty"] = true;
                        mutable["hint"] = RenderedViewEmptyHint;
                    }
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            return ServiceExecutionRules.ConvertException("update_draft", ex, "Review the GREYHOUND error message and correct the requested operation.");
        }
        finally
        {
            // CancellationToken.None lets the unlock run even after the caller's token has been
            // cancelled.
            _ = await _lockClient.Item.UnlockAsync(request.ItemId, CancellationToken.None).AsDictionaryAsync();
        }
    }

    /// <summary>
    /// Prueft source_html vor dem Backend-Schreibzugriff: Es darf nicht mit body_html oder body_text
    /// kombiniert werden und nicht leer sein.
    /// </summary>
    private static IReadOnlyDictionary<string, object?>? ValidateSource(UpdateDraftRequest request)
    {
        // Null means no source write. Whitespace-only text is refused below because writing it
        // would replace the editor data with nothing.
        if (request.SourceHtml is null) return null;
        if (request.BodyHtml is not null || request.BodyText is not null)
            return ErrorPayloads.General("update_draft",
                "source_html cannot be combined with body_html or body_text.",
                "Pass either source_html (written 1:1 to the editor data) or body_html/body_text, not both.");
        if (!string.IsNullOrWhiteSpace(request.SourceHtml)) return null;
        return ErrorPayloads.General("update_draft",
            "source_html must not be empty; it would erase the draft content.",
            "Pass the complete source, for example as read with get_item(include_source=true).");
    }

    /// <summary>Weist den rohen Quellinhalt 1:1 den Editordaten zu.</summary>
    private static void ApplySource(Dictionary<string, object?> merged, string property, string sourceHtml)
    {
        // AsMutable copies the nested maps so the read item's dictionaries are not changed in
        // place.
        var properties = AsMutable(merged.GetValueOrDefault("Properties"));
        var section = AsMutable(properties.GetValueOrDefault(property));
        section["EditorData"] = sourceHtml;
        // Removing both views makes the backend's rendered result, not an older one, what the
        // re-read sees.
        section.Remove("ViewData"); // eine alte Rendered-View darf nicht noch als Archivbody anstehen
        merged.Remove("ViewData"); // wie in ApplyBody: auch das Hauptfeld verwirft die alte View
        properties[property] = section;
        merged["Properties"] = properties;
        SetHtmlFlag(merged);
    }

    /// <summary>Setzt das HTML-Flag (8192) in den Item-Flags.</summary>
    private static void SetHtmlFlag(Dictionary<string, object?> merged)
    {
        // A missing or unparsable Flags value counts as 0. Example: Flags "3" becomes 3 |
        // UseHtmlFlag, which keeps the existing bits.
        var flags = merged.TryGetValue("Flags", out var raw) && long.TryParse(raw?.ToString(), out var parsed) ? parsed : 0;
        merged["Flags"] = flags | BackendItemPayload.UseHtmlFlag;
    }

    /// <summary>
    /// Anything that is not a read-only string map, including null, yields an empty map, so content
    /// stored under that key in another form is dropped.
    /// </summary>
    private static Dictionary<string, object?> AsMutable(object? values)
        => values is IReadOnlyDictionary<string, object?> map
            ? new Dictionary<string, object?>(map, StringComparer.Ordinal)
            : new Dictionary<string, object?>(StringComparer.Ordinal);

    /// <summary>
    /// HTML wins when both bodies are given. The editor data is wrapped by BuildEditorHtml, while
    /// the view data keeps the raw input at both levels. If neither body is given, only the
    /// top-level ViewData is removed and the section is written back as it was.
    /// </summary>
    internal static void ApplyBody(Dictionary<string, object?> merged, string property, string? bodyHtml, string? bodyText)
    {
        var properties = AsMutable(merged.GetValueOrDefault("Properties"));
        var section = AsMutable(properties.GetValueOrDefault(property));
        // Ein Body-Schreibzugriff macht eine fruehere Rendered-View ungueltig: Bleibt der alte
        // ViewData stehen, wird der Entwurf mit dem alten Archiv-/Vorschaubody zurueckgegeben.
        merged.Remove("ViewData");
        if (bodyHtml is not null)
        {
            var editorHtml = BackendItemPayload.BuildEditorHtml(bodyHtml);
            section["EditorData"] = editorHtml;
            // Gerenderte Body-Ansicht (Archiv-Body) aus dem uebergebenen HTML
            section["ViewData"] = bodyHtml;
            merged["ViewData"] = bodyHtml;
            SetHtmlFlag(merged);
        }
        else if (bodyText is not null)
        {
            // Plain text is converted to HTML for the editor, but the view keeps the original
            // text.
            section["EditorData"] = BackendItemPayload.BuildEditorHtml(BackendItemPayload.PlainTextToHtml(bodyText));
            section["ViewData"] = bodyText;
            merged["ViewData"] = bodyText;
            SetHtmlFlag(merged);
        }

        properties[property] = section;
        merged["Properties"] = properties;
    }

    /// <summary>
    /// Prüft nach dem Schreiben, ob das Backend den Body des Entwurfs gespeichert hat. Gibt
    /// <c>null</c> zurück, wenn das Item nicht gelesen werden kann; das zweite Element meldet,
    /// daß der Editorinhalt zwar ankam, aber keine sichtbare Archiv-/Vorschaufassung vorliegt.
    /// Ein Quell-Schreibzugriff prüft den gerenderten Body der Quellart, ohne verbatim gespeicherte
    /// Scripts oder Platzhalter als leere Antwort zu werten.
    /// </summary>
    private async Task<(bool? Persisted, bool RenderedViewEmpty)> VerifyBodyAsync(long itemId, string? sourceProperty, CancellationToken cancellationToken)
    {
        try
        {
            var item = await _client.Item.GetAsync(itemId, markAsReading: false, cancellationToken).AsNormalizedDictionaryAsync();
            // An empty or error read is reported as unknown, not as a missing body.
            if (item.Count == 0 || item.ContainsKey("error")) return (null, false);
            // The body_html and body_text path uses HasBody alone and never reports an empty
            // rendered view.
            if (sourceProperty is null) return (BackendItemPayload.HasBody(item), false);
            var editorPresent = HasKindText(item, sourceProperty, "EditorData");
            // Example: the editor data is present but neither view has content, giving (true,
            // true). With no editor data the result is (false, false), which makes the caller
            // return body_not_persisted.
            return (editorPresent, editorPresent && !HasRenderedView(item, sourceProperty));
        }
        catch (Exception)
        {
            // Exceptions sind infrastrukturell; ein fachlicher GREYHOUND-Fehler kommt abgesetzt im Envelope.
            return (null, false);
        }
    }

    /// <summary>
    /// Top-level ViewData counts when it is non-blank. The section's ViewData counts only if
    /// BackendItemPayload.HasVisibleBodyText accepts it.
    /// </summary>
    private static bool HasRenderedView(IReadOnlyDictionary<string, object?> item, string property)
        => !string.IsNullOrWhiteSpace(item.GetValueOrDefault("ViewData")?.ToString())
           || BackendItemPayload.HasVisibleBodyText(KindText(item, property, "ViewData"));

    private static bool HasKindText(IReadOnlyDictionary<string, object?> item, string property, string key)
        => !string.IsNullOrWhiteSpace(KindText(item, property, key));

    private static string? KindText(IReadOnlyDictionary<string, object?> item, string property, string key)
    {
        var properties = item.GetValueOrDefault("Properties") as IReadOnlyDictionary<string, object?>;
        // The section is matched case-insensitively, while writing uses ordinal keys. The first
        // matching entry wins.
        var section = properties?.FirstOrDefault(entry => string.Equals(entry.Key, property, StringComparison.OrdinalIgnoreCase)).Value
            as IReadOnlyDictionary<string, object?>;
        return section?.GetValueOrDefault(key)?.ToString();
    }

    /// <summary>
    /// Because nulls are skipped, a request field can never clear a stored value through Merge; the
    /// topic is cleared by passing 0L instead.
    /// </summary>
    private static void Merge(Dictionary<string, object?> target, string key, object? value)
    {
        if (value is not null)
            target[key] = value;
    }

    /// <summary>
    /// Zielgruppe eines Entwurfsschreibzugriffs: die neu gegebene Referenz gewinnt, sonst die bestehende.
    /// Maßgeblich für die Template-Zulässigkeitsprüfung gegen die Ziel-Gruppe.
    /// </summary>
    private static long TargetGroupId(Dictionary<string, object?> merged, object? requestedGroup)
        => long.TryParse((requestedGroup ?? merged.GetValueOrDefault("GroupRef"))?.ToString(),
            System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture, out var parsed)
            ? parsed
            : 0;

    /// <summary>
    /// A missing or non-numeric Kind gives 0, and that value is what BodyPropertyForKind then
    /// receives.
    /// </summary>
    private static int GetKind(Dictionary<string, object?> values)
        => values.TryGetValue("Kind", out var kind) && int.TryParse(kind?.ToString(), out var parsed) ? parsed : 0;

    /// <summary>
    /// The caller only trusts state when this returns true. A missing key leaves -1, while a failed
    /// parse leaves the value int.TryParse sets.
    /// </summary>
    private static bool TryState(IReadOnlyDictionary<string, object?> values, out int state)
    {
        state = -1;
        return values.TryGetValue("State", out var raw) && int.TryParse(raw?.ToString(), out state);
    }
}
