/*
 * Creates, updates and deletes topics and colours through the backend client and returns
 * dictionaries that describe each outcome. Every operation first asks the access policy whether it
 * is allowed. It then loads a fresh list from the backend to resolve references and catch
 * duplicates. Creates resolve categories, post a definition and read the record back. Edits and
 * deletes run under a lock held around the backend call. Updates and deletes then read the backend
 * again to confirm the change took effect. Finally they rebuild the shared reference catalog so
 * its id-to-name maps match the backend.
 */
using System.Globalization;
using System.Text.Json;
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Enrichment;
using Greyhound.Mcp.GreyhoundLib;
using Greyhound.Mcp.GreyhoundLib.Categories;
using Greyhound.Mcp.GreyhoundLib.Colors;
using Greyhound.Mcp.GreyhoundLib.Topics;
using Greyhound.Mcp.Server;

namespace Greyhound.Mcp.Services;

/// <summary>Topics and colours: write operations.</summary>
public sealed class AssignmentService(
    IAssignmentClient client,
    ReferenceCatalogAccessor catalog,
    ToolAccessPolicy policy)
{
    /// <summary>
    /// Wraps the topic lock and unlock endpoints for edits and deletes. The lambdas capture the
    /// primary-constructor client, so the lock talks to the same backend as the service.
    /// </summary>
    private readonly MasterDataLock _topicLock = new(
        (id, token) => client.Topic.LockAsync(id, token),
        (id, token) => client.Topic.UnlockAsync(id, token));

    /// <summary>
    /// Same pattern as the topic lock, but bound to the colour endpoints.
    /// </summary>
    private readonly MasterDataLock _colorLock = new(
        (id, token) => client.Color.LockAsync(id, token),
        (id, token) => client.Color.UnlockAsync(id, token));

    /// <summary>
    /// Unlike update and delete, this method has no try block. Exceptions from reference resolution
    /// or backend calls reach the caller instead of being turned into error payloads.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, object?>> CreateTopicAsync(
        string name,
        object? parent,
        IReadOnlyList<object?>? categories,
        string? description,
        bool createAnyway,
        CancellationToken cancellationToken = default)
    {
        ServiceExecutionRules.RequireNonEmpty(name, nameof(name));
        // A non-null result is a ready-made refusal payload, returned unchanged before any backend
        // call.
        var blocked = ServiceExecutionRules.CheckPolicy(policy, "create_topic");
        if (blocked is not null) return blocked;

        // This one listing serves three purposes: it resolves the parent, feeds the duplicate
        // check, and is the "before" snapshot if the new ID must be found afterwards.
        var existing = await ListTopicsAsync(cancellationToken);
        // A null or blank parent, or the literal "0", means top level and gives a null parent
        // reference. Any other value must resolve against the existing topics.
        var parentRef = parent is not null && !string.IsNullOrWhiteSpace(parent.ToString())
            && parent.ToString() != "0"
                ? MasterDataReferences.Resolve(parent, existing, "Thema")
                : (long?)null;

        // Names may repeat across levels but not within one. "Steuer" under parent 12 clashes with
        // "steuer" under 12, but not with "Steuer" under 7 or at top level.
        var duplicates = existing.Where(topic =>
            string.Equals(topic.Name, name.Trim(), StringComparison.OrdinalIgnoreCase)
            && MasterDataReferences.ParentOf(topic) == parentRef).ToArray();
        // With createAnyway set, duplicates are ignored and the topic is created regardless.
        if (duplicates.Length > 0 && !createAnyway)
        {
            return new Dictionary<string, object?>
            {
                ["status"] = "duplicate",
                ["type"] = "topic",
                ["existing"] = duplicates.Select(topic => new { id = topic.Id, name = topic.Name, path = topic.Path }).ToArray()
            };
        }

        // A null result means no categories came out of the request. The caller gets the full
        // category list to choose from, and nothing is created.
        var categoryRefs = await ResolveCategoriesAsync(categories, cancellationToken);
        if (categoryRefs is null)
        {
            var available = await ListCategoriesAsync(cancellationToken);
            return MasterDataResults.NeedCategories("topic", available);
        }

        // New records always go to workspace 0.
        var definition = new Dictionary<string, object?>
        {
            ["Name"] = name.Trim(),
            ["WorkSpace"] = 0,
            ["CategoryRefs"] = categoryRefs
        };
        // Top-level topics carry no ParentRef at all rather than an explicit 0.
        if (parentRef is not null) definition["ParentRef"] = parentRef;
        if (!string.IsNullOrWhiteSpace(description)) definition["Description"] = description;

        var created = await BackendResponse.AsDictionaryAsync(
            client.Topic.NewAsync(BackendResponse.AsApiPayload(definition), cancellationToken));
        // If the create response holds no ID, the new topic is searched for in a fresh listing. If
        // that also fails, an exception is thrown even though the backend accepted the create.
        var id = MasterDataPayload.Id(created) ??
            await FindCreatedTopicIdAsync(existing, name, parentRef, cancellationToken)
            ?? throw new InvalidOperationException(
                "GREYHOUND accepted the topic creation but returned no ID and the new topic could not be found in the refreshed catalog.");
        // The record is read back so the returned name, path and parent are what the backend
        // stored, not what was sent.
        var result = await BackendResponse.AsDictionaryAsync(
            client.Topic.GetAsync(id, cancellationToken));
        // The catalog is refreshed only after a successful read-back, so a failed create leaves it
        // untouched.
        await RefreshTopicsAsync(cancellationToken);
        return new Dictionary<string, object?>
        {
            ["ok"] = true,
            ["status"] = "created",
            ["type"] = "topic",
            ["id"] = id,
            ["name"] = MasterDataPayload.Text(result, "Name"),
            ["path"] = MasterDataPayload.Text(result, "Path"),
            ["parent_ref"] = MasterDataPayload.Number(result, "ParentRef"),
            ["category_refs"] = categoryRefs
        };
    }

    /// <summary>
    /// Follows the same flow as topic creation, but colours are flat: there is no parent, and names
    /// must be unique across all colours.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, object?>> CreateColorAsync(
        string name,
        object? color,
        IReadOnlyList<object?>? categories,
        string? description,
        bool createAnyway,
        CancellationToken cancellationToken = default)
    {
        ServiceExecutionRules.RequireNonEmpty(name, nameof(name));
        var blocked = ServiceExecutionRules.CheckPolicy(policy, "create_color");
        if (blocked is not null) return blocked;

        var existing = await ListColorsAsync(cancellationToken);
        var duplicates = existing.Where(entry => string.Equals(entry.Name, name.Trim(), StringComparison.OrdinalIgnoreCase)).ToArray();
        if (duplicates.Length > 0 && !createAnyway)
        {
            // Existing entries are reported with their code as hex. An entry without a code shows
            // as "#000000".
            return new Dictionary<string, object?>
            {
                ["status"] = "duplicate",
                ["type"] = "color",
                ["existing"] = duplicates.Select(entry => new { id = entry.Id, name = entry.Name, color = ToHex(entry.Code.GetValueOrDefault()) }).ToArray()
            };
        }

        var categoryRefs = await ResolveCategoriesAsync(categories, cancellationToken);
        if (categoryRefs is null)
        {
            var available = await ListCategoriesAsync(cancellationToken);
            return MasterDataResults.NeedCategories("color", available);
        }

        // ParseColor throws ArgumentException on unreadable input. Since this method has no try
        // block, that exception reaches the caller.
        var definition = new Dictionary<string, object?>
        {
            ["Name"] = name.Trim(),
            ["Code"] = ParseColor(color),
            ["WorkSpace"] = 0,
            ["CategoryRefs"] = categoryRefs
        };
        if (!string.IsNullOrWhiteSpace(description)) definition["Description"] = description;

        var created = await BackendResponse.AsDictionaryAsync(
            client.Color.NewAsync(BackendResponse.AsApiPayload(definition), cancellationToken));
        var id = MasterDataPayload.Id(created) ??
            await FindCreatedColorIdAsync(existing, name, cancellationToken)
            ?? throw new InvalidOperationException(
                "GREYHOUND accepted the color creation but returned no ID and the new color could not be found in the refreshed catalog.");
        var result = await BackendResponse.AsDictionaryAsync(
            client.Color.GetAsync(id, cancellationToken));
        await RefreshColorsAsync(cancellationToken);
        // A missing Code in the read-back becomes 0, which is reported as "#000000".
        var code = MasterDataPayload.Number(result, "Code") ?? 0L;
        return new Dictionary<string, object?>
        {
            ["ok"] = true,
            ["status"] = "created",
            ["type"] = "color",
            ["id"] = id,
            ["name"] = MasterDataPayload.Text(result, "Name"),
            ["color"] = ToHex(code),
            ["code"] = code,
            ["category_refs"] = categoryRefs
        };
    }

    public async Task<IReadOnlyDictionary<string, object?>> UpdateTopicAsync(
        object? topic,
        string? name,
        object? parent,
        IReadOnlyList<object?>? categories,
        string? description,
        CancellationToken cancellationToken = default)
    {
        // The policy is checked before the empty-request check, so a blocked caller gets the
        // policy refusal even when sending nothing.
        var blocked = ServiceExecutionRules.CheckPolicy(policy, "update_topic");
        if (blocked is not null) return blocked;
        // Only null counts as "not provided". An empty name passes this check and is then rejected
        // by RequireNonEmpty inside the try.
        if (name is null && parent is null && categories is null && description is null)
            return ErrorPayloads.General("update_topic", "Nothing to change: provide name, parent, categories or description.",
                "Set at least one field to change and retry.");

        // From here on, every exception, including failed reference resolution and backend errors,
        // is turned into an update_topic error payload.
        try
        {
            if (name is not null) ServiceExecutionRules.RequireNonEmpty(name, nameof(name));
            var existing = await ListTopicsAsync(cancellationToken);
            var id = MasterDataReferences.Resolve(topic, existing, "Thema");
            // Single relies on Resolve having returned an ID that is in the same listing.
            var current = existing.Single(entry => entry.Id == id);

            var parentChanged = parent is not null;
            // Without a parent argument, the current parent is kept. That matters for the
            // duplicate check, which must look at the level the topic will end up on.
            var parentRef = parentChanged
                ? MasterDataReferences.IsRootReference(parent) ? (long?)null
                    : MasterDataReferences.Resolve(parent, existing, "Thema")
                : MasterDataReferences.ParentOf(current);
            // A move is rejected if the new parent is the topic itself or, as IsDescendant
            // decides, lies in its subtree. Either would create a cycle.
            if (parentChanged && parentRef is not null && (parentRef == id ||
                MasterDataReferences.IsDescendant(parentRef.Value, id, existing)))
            {
                return ErrorPayloads.General("update_topic",
                    $"Thema {id} kann nicht unter sich selbst oder eines seiner Unterthemen verschoben werden.",
                    "Choose a parent outside of this topic's subtree, or 'none' for the top level.");
            }

            // Eindeutigkeit nur auf derselben Ebene: gleicher Name unter anderem Parent ist erlaubt.
            var targetName = name?.Trim() ?? current.Name;
            var duplicates = existing.Where(entry =>
                entry.Id != id && MasterDataReferences.ParentOf(entry) == parentRef
                && string.Equals(entry.Name, targetName, StringComparison.OrdinalIgnoreCase)).ToArray();
            // Duplicates block only a rename or a move. Changing just the description or
            // categories is allowed even if a clash already exists.
            if ((name is not null || parentChanged) && duplicates.Length > 0)
            {
                return MasterDataResults.Duplicate("update_topic",
                    $"Auf dieser Ebene gibt es bereits ein Thema '{targetName}'.",
                    duplicates.Select(entry => new { id = entry.Id, name = entry.Name, path = entry.Path }));
            }

            var categoryRefs = categories is null ? null : await ResolveRequiredCategoriesAsync(
                categories, cancellationToken);
            // Only supplied fields enter the change set. This set drives the merge, the
            // not-applied check and updated_fields.
            var changes = new Dictionary<string, object?>(StringComparer.Ordinal);
            if (name is not null) changes["Name"] = targetName;
            // A move to top level is sent as ParentRef 0, not as a missing field.
            if (parentChanged) changes["ParentRef"] = parentRef ?? 0L;
            if (categoryRefs is not null) changes["CategoryRefs"] = categoryRefs;
            if (description is not null) changes["Description"] = description;

            // The current record is fetched inside the lock, so the merge is based on its state
            // while the lock is held. Any unlock failure comes back as a value and is later
            // returned as a warning, not as an error.
            var unlockError = await _topicLock.EditAsync(id, async () =>
            {
                var currentDocument = await BackendResponse.AsNormalizedDictionaryAsync(
                    client.Topic.GetAsync(id, cancellationToken));
                // Jeder PUT braucht die vollständige Definition; die geänderten Felder
                // werden auf den aktuellen Datensatz gelegt.
                var updated = MasterDataPayload.Merge(currentDocument, changes);
                await client.Topic.PutAsync(BackendResponse.AsApiPayload(updated), cancellationToken);
            });
            // The verification read happens after the lock is released and compares the stored
            // record with the requested changes.
            var after = await BackendResponse.AsDictionaryAsync(
                client.Topic.GetAsync(id, cancellationToken));
            await RefreshTopicsAsync(cancellationToken);

            // Das Backend meldet einige Fälle mit 200 OK, setzt das Feld aber nicht um.
            // Solche Felder werden gemeldet statt kommentarlos „updated" zu melden.
            var notApplied = MasterDataPayload.NotApplied(changes, after, FieldName);
            // If any requested field did not take effect, the result is a not-applied payload
            // instead of "updated". It still carries the unlock error, if any.
            if (notApplied.Length > 0)
                return MasterDataResults.NotApplied("update_topic", "Thema", id, notApplied, unlockError);

            var response = new Dictionary<string, object?>
            {
                ["ok"] = true,
                ["status"] = "updated",
                ["type"] = "topic",
                ["id"] = id,
                ["name"] = MasterDataPayload.Text(after, "Name"),
                ["path"] = MasterDataPayload.Text(after, "Path"),
                ["parent_ref"] = MasterDataReferences.NormalizeParent(
                    MasterDataPayload.Number(after, "ParentRef")),
                ["category_refs"] = MasterDataPayload.LongList(
                    after.GetValueOrDefault("CategoryRefs")),
                ["updated_fields"] = changes.Keys.Select(FieldName).ToArray()
            };
            // An unlock problem does not undo a successful update; it is only added as a warning.
            if (unlockError is not null) response["unlock_warning"] = unlockError;
            return response;
        }
        catch (Exception error)
        {
            return ServiceExecutionRules.ConvertException("update_topic", error,
                "Check the topic reference and values, then retry.");
        }
    }

    /// <summary>
    /// A topic is deleted only if no topic lists it as direct parent. Success is confirmed by
    /// listing again afterwards.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, object?>> DeleteTopicAsync(
        object? topic, CancellationToken cancellationToken = default)
    {
        var blocked = ServiceExecutionRules.CheckPolicy(policy, "delete_topic");
        if (blocked is not null) return blocked;

        try
        {
            var existing = await ListTopicsAsync(cancellationToken);
            var id = MasterDataReferences.Resolve(topic, existing, "Thema");
            var current = existing.Single(entry => entry.Id == id);
            // Only direct children are counted. Deeper descendants are always covered through
            // them, since each of them has an ancestor among the direct children.
            var subtopics = existing.Where(entry => MasterDataReferences.ParentOf(entry) == id).ToArray();
            if (subtopics.Length > 0)
            {
                var failure = ErrorPayloads.General("delete_topic",
                    $"Thema '{current.Path ?? current.Name}' hat {subtopics.Length} Unterthema/Unterthemen und wird nicht gelöscht.",
                    "Delete or move the subtopics first (update_topic with parent), then retry.");
                // The general error payload is extended with a fixed error code and the child
                // list, so callers can move or delete those children first.
                failure["error"] = "has_subtopics";
                failure["subtopics"] = subtopics.Select(entry => new { id = entry.Id, name = entry.Name, path = entry.Path }).ToArray();
                return failure;
            }

            // The delete call runs under the topic lock, the same lock used for edits.
            await _topicLock.DeleteAsync(id, () => client.Topic.DeleteAsync(id, cancellationToken));

            // Das Backend meldet auch teilweise angewandte Löschungen mit 200 OK;
            // wer nach dem Löschen noch gelistet ist, ist fehlgeschlagen.
            var remaining = await ListTopicsAsync(cancellationToken);
            // The catalog is refreshed before the verdict, so it matches the backend whether or
            // not the delete took effect.
            await RefreshTopicsAsync(cancellationToken);
            // A topic still listed counts as a failed delete even if the delete call returned
            // without error.
            if (remaining.Any(entry => entry.Id == id))
                return MasterDataResults.DeleteNotPerformed("delete_topic", "Thema", id);

            // Name and path come from the snapshot taken before deletion, since the record can no
            // longer be read.
            return new Dictionary<string, object?>
            {
                ["ok"] = true,
                ["status"] = "deleted",
                ["type"] = "topic",
                ["id"] = id,
                ["name"] = current.Name,
                ["path"] = current.Path
            };
        }
        catch (Exception error)
        {
            return ServiceExecutionRules.ConvertException("delete_topic", error,
                "Check the topic reference, then retry.");
        }
    }

    /// <summary>
    /// Mirrors topic updates, without parent handling. Colour names must be unique across the whole
    /// list.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, object?>> UpdateColorAsync(
        object? color,
        string? name,
        object? newColor,
        IReadOnlyList<object?>? categories,
        string? description,
        CancellationToken cancellationToken = default)
    {
        var blocked = ServiceExecutionRules.CheckPolicy(policy, "update_color");
        if (blocked is not null) return blocked;
        if (name is null && newColor is null && categories is null && description is null)
            return ErrorPayloads.General("update_color", "Nothing to change: provide name, new_color, categories or description.",
                "Set at least one field to change and retry.");

        try
        {
            if (name is not null) ServiceExecutionRules.RequireNonEmpty(name, nameof(name));
            var existing = await ListColorsAsync(cancellationToken);
            var id = MasterDataReferences.Resolve(color, existing, "Kennzeichnung");

            var targetName = name?.Trim();
            // When no name is given, targetName is null and no entry matches, so the duplicate
            // check has no effect.
            var duplicates = existing.Where(entry => entry.Id != id
                && string.Equals(entry.Name, targetName, StringComparison.OrdinalIgnoreCase)).ToArray();
            if (targetName is not null && duplicates.Length > 0)
            {
                return MasterDataResults.Duplicate("update_color",
                    $"Es gibt bereits eine Kennzeichnung '{targetName}'.",
                    duplicates.Select(entry => new { id = entry.Id, name = entry.Name, color = ToHex(entry.Code.GetValueOrDefault()) }));
            }

            var categoryRefs = categories is null ? null : await ResolveRequiredCategoriesAsync(
                categories, cancellationToken);
            var changes = new Dictionary<string, object?>(StringComparer.Ordinal);
            if (targetName is not null) changes["Name"] = targetName;
            // The new colour is parsed before the lock is taken, so bad input fails early and is
            // turned into an update_color error.
            if (newColor is not null) changes["Code"] = ParseColor(newColor);
            if (categoryRefs is not null) changes["CategoryRefs"] = categoryRefs;
            if (description is not null) changes["Description"] = description;

            // Same pattern as topic edits: fetch the current record, merge the changes and PUT it,
            // all under the colour lock, with any unlock failure kept as a warning.
            var unlockError = await _colorLock.EditAsync(id, async () =>
            {
                var currentDocument = await BackendResponse.AsNormalizedDictionaryAsync(
                    client.Color.GetAsync(id, cancellationToken));
                var updated = MasterDataPayload.Merge(currentDocument, changes);
                await client.Color.PutAsync(BackendResponse.AsApiPayload(updated), cancellationToken);
            });
            var after = await BackendResponse.AsDictionaryAsync(
                client.Color.GetAsync(id, cancellationToken));
            await RefreshColorsAsync(cancellationToken);

            var notApplied = MasterDataPayload.NotApplied(changes, after, FieldName);
            if (notApplied.Length > 0)
                return MasterDataResults.NotApplied("update_color", "Kennzeichnung", id, notApplied, unlockError);

            // A missing Code in the read-back is reported as 0, which is "#000000".
            var code = MasterDataPayload.Number(after, "Code") ?? 0L;
            var response = new Dictionary<string, object?>
            {
                ["ok"] = true,
                ["status"] = "updated",
                ["type"] = "color",
                ["id"] = id,
                ["name"] = MasterDataPayload.Text(after, "Name"),
                ["color"] = ToHex(code),
                ["code"] = code,
                ["category_refs"] = MasterDataPayload.LongList(after.GetValueOrDefault("CategoryRefs")),
                ["updated_fields"] = changes.Keys.Select(FieldName).ToArray()
            };
            if (unlockError is not null) response["unlock_warning"] = unlockError;
            return response;
        }
        catch (Exception error)
        {
            return ServiceExecutionRules.ConvertException("update_color", error,
                "Check the color reference and values, then retry.");
        }
    }

    public async Task<IReadOnlyDictionary<string, object?>> DeleteColorAsync(
        object? color, CancellationToken cancellationToken = default)
    {
        var blocked = ServiceExecutionRules.CheckPolicy(policy, "delete_color");
        if (blocked is not null) return blocked;

        try
        {
            var existing = await ListColorsAsync(cancellationToken);
            var id = MasterDataReferences.Resolve(color, existing, "Kennzeichnung");
            // The record is captured before deletion so its name and colour can still be reported.
            var current = existing.Single(entry => entry.Id == id);
            await _colorLock.DeleteAsync(id, () => client.Color.DeleteAsync(id, cancellationToken));

            // Das Backend meldet auch teilweise angewandte Löschungen mit 200 OK;
            // wer nach dem Löschen noch gelistet ist, ist fehlgeschlagen.
            var remaining = await ListColorsAsync(cancellationToken);
            await RefreshColorsAsync(cancellationToken);
            // A colour still listed after the delete is reported as not deleted.
            if (remaining.Any(entry => entry.Id == id))
                return MasterDataResults.DeleteNotPerformed("delete_color", "Kennzeichnung", id);

            return new Dictionary<string, object?>
            {
                ["ok"] = true,
                ["status"] = "deleted",
                ["type"] = "color",
                ["id"] = id,
                ["name"] = current.Name,
                ["color"] = ToHex(current.Code.GetValueOrDefault())
            };
        }
        catch (Exception error)
        {
            return ServiceExecutionRules.ConvertException("delete_color", error,
                "Check the color reference, then retry.");
        }
    }

    /// <summary>Kategorie-Namen/-Nummern zu Refs auflösen; jede unbekannte Referenz ist ein Fehler.</summary>
    private async Task<long[]> ResolveRequiredCategoriesAsync(
        IReadOnlyList<object?> categories, CancellationToken cancellationToken)
        => MasterDataCategories.ResolveRequired(categories, await ListCategoriesAsync(cancellationToken));

    /// <summary>Roher Payload-Schlüssel → Name im Änderungsprotokoll.</summary>
    private static string FieldName(string key) => key switch
    {
        "Name" => "name",
        "ParentRef" => "parent",
        "CategoryRefs" => "categories",
        "Description" => "description",
        "Code" => "color",
        _ => key
    };

    /// <summary>
    /// Used by creates. Callers treat a null result as "categories needed" and return the available
    /// list instead of creating.
    /// </summary>
    private async Task<long[]?> ResolveCategoriesAsync(
        IReadOnlyList<object?>? requested, CancellationToken cancellationToken)
        => MasterDataCategories.ResolveOrDefault(requested, await ListCategoriesAsync(cancellationToken));

    /// <summary>
    /// Rebuilds both topic maps from a fresh listing, keyed by the ID as an invariant-culture
    /// string. Topics with a blank path are left out of the path map.
    /// </summary>
    private async Task RefreshTopicsAsync(CancellationToken cancellationToken)
    {
        var topics = await ListTopicsAsync(cancellationToken);
        catalog.Topics = topics.ToDictionary(topic => topic.Id.ToString(CultureInfo.InvariantCulture), topic => topic.Name, StringComparer.Ordinal);
        catalog.TopicPaths = topics.Where(topic => !string.IsNullOrWhiteSpace(topic.Path))
            .ToDictionary(topic => topic.Id.ToString(CultureInfo.InvariantCulture), topic => topic.Path!, StringComparer.Ordinal);
    }

    /// <summary>
    /// Only the id-to-name map exists for colours.
    /// </summary>
    private async Task RefreshColorsAsync(CancellationToken cancellationToken)
    {
        var colors = await ListColorsAsync(cancellationToken);
        catalog.Colors = colors.ToDictionary(color => color.Id.ToString(CultureInfo.InvariantCulture), color => color.Name, StringComparer.Ordinal);
    }

    /// <summary>
    /// The match must meet three conditions: the ID is absent from the pre-create snapshot, the
    /// trimmed name matches ignoring case, and the parent is the same. SingleOrDefault returns null
    /// for no match and throws if two new topics both match.
    /// </summary>
    private async Task<long?> FindCreatedTopicIdAsync(IReadOnlyList<AssignmentDefinition> before,
        string name, long? parentRef, CancellationToken cancellationToken)
    {
        var after = await ListTopicsAsync(cancellationToken);
        return after.Where(topic => !before.Any(existing => existing.Id == topic.Id) && string.Equals(topic.Name, name.Trim(), StringComparison.OrdinalIgnoreCase)
            && MasterDataReferences.ParentOf(topic) == parentRef)
            .Select(topic => (long?)topic.Id).SingleOrDefault();
    }

    /// <summary>
    /// Same search as for topics, minus the parent condition.
    /// </summary>
    private async Task<long?> FindCreatedColorIdAsync(IReadOnlyList<AssignmentDefinition> before,
        string name, CancellationToken cancellationToken)
    {
        var after = await ListColorsAsync(cancellationToken);
        return after.Where(color => !before.Any(existing => existing.Id == color.Id) && string.Equals(color.Name, name.Trim(), StringComparison.OrdinalIgnoreCase))
            .Select(color => (long?)color.Id).SingleOrDefault();
    }

    /// <summary>
    /// Each list helper asks the backend afresh on every call with no caching. For example, a topic
    /// update lists topics twice and categories once.
    /// </summary>
    private async Task<IReadOnlyList<AssignmentDefinition>> ListCategoriesAsync(CancellationToken cancellationToken)
        => MasterDataReferences.ToDefinitions(await BackendResponse.RawAsync(client.Category.GetListAsync(
            null, cancellationToken)));

    private async Task<IReadOnlyList<AssignmentDefinition>> ListTopicsAsync(CancellationToken cancellationToken)
        => MasterDataReferences.ToDefinitions(await BackendResponse.RawAsync(client.Topic.GetListAsync(
            null, cancellationToken)));

    private async Task<IReadOnlyList<AssignmentDefinition>> ListColorsAsync(CancellationToken cancellationToken)
        => MasterDataReferences.ToDefinitions(await BackendResponse.RawAsync(client.Color.GetListAsync(
            null, cancellationToken)));

    /// <summary>
    /// Returns the colour as a BGR integer, with red in the low byte. Accepted inputs are an
    /// integer in 0..0xFFFFFF, a known colour name, #RRGGBB or #RGB hex, or three 0..255 values as
    /// "r,g,b" or "rgb(r,g,b)".
    /// </summary>
    private static long ParseColor(object? value)
    {
        // A JSON number is read as Int64. Any other JSON value is read as a string, with null
        // becoming the empty string.
        if (value is JsonElement element)
            value = element.ValueKind == JsonValueKind.Number ? element.GetInt64() : element.GetString() ?? "";
        // Integers in range are taken as already BGR and returned unchanged. Out-of-range integers
        // fall through to the text parsing below.
        if (value is long longValue && longValue is >= 0 and <= 0x00FF_FFFF) return longValue;
        if (value is int intValue && intValue is >= 0 and <= 0x00FF_FFFF) return intValue;

        var text = value?.ToString()?.Trim() ?? "";
        // Keys are matched ignoring case, and both the "gruen" and "grün" spellings are accepted.
        var names = new Dictionary<string, (int red, int green, int blue)>(StringComparer.OrdinalIgnoreCase)
        {
            ["rot"] = (255, 0, 0), ["red"] = (255, 0, 0), ["gruen"] = (0, 128, 0), ["grün"] = (0, 128, 0),
            ["green"] = (0, 128, 0), ["blau"] = (0, 0, 255), ["blue"] = (0, 0, 255), ["orange"] = (255, 128, 0),
            ["gelb"] = (255, 255, 0), ["yellow"] = (255, 255, 0)
        };
        if (names.TryGetValue(text, out var named)) return Bgr(named.red, named.green, named.blue);

        var hex = text.TrimStart('#');
        // Three-digit shorthand doubles each digit, so "F80" becomes "FF8800".
        if (hex.Length == 3) hex = string.Concat(hex.Select(character => new string(character, 2)));
        // Hex is read as RRGGBB. For example, #FF8000 gives red 255, green 128 and blue 0, stored
        // as 0x0080FF = 33023.
        if (hex.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb))
            return Bgr(rgb >> 16, (rgb >> 8) & 0xFF, rgb & 0xFF);

        // The "rgb(...)" wrapper is removed before splitting. Otherwise the text is split on
        // commas as it stands.
        var parts = text.StartsWith("rgb(", StringComparison.OrdinalIgnoreCase) && text.EndsWith(')')
            ? text[4..^1].Split(',') : text.Split(',');
        // All three parts must be integers within 0..255 before any is used.
        if (parts.Length == 3 && parts.All(part => int.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var channel) && channel is >= 0 and <= 255))
            return Bgr(int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture), int.Parse(parts[2], CultureInfo.InvariantCulture));
        throw new ArgumentException("color muss #RRGGBB, r,g,b, ein bekannter Farbname oder ein BGR-Integer sein.", nameof(value));
    }

    /// <summary>
    /// Blue goes in bits 16..23, green in bits 8..15 and red in bits 0..7. For example, (255, 0, 0)
    /// gives 0x0000FF = 255.
    /// </summary>
    private static long Bgr(int red, int green, int blue) => (blue << 16) | (green << 8) | red;
    /// <summary>
    /// Turns BGR back into #RRGGBB by reading the low byte first. For example, 33023 (0x0080FF)
    /// becomes "#FF8000", the reverse of Bgr.
    /// </summary>
    private static string ToHex(long code) => $"#{code & 0xFF:X2}{(code >> 8) & 0xFF:X2}{(code >> 16) & 0xFF:X2}";
}
