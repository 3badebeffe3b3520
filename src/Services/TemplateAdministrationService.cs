/*
 * Lists, creates, updates and deletes templates through the backend client, and returns every
 * outcome as a result dictionary instead of throwing. Only the write operations check the access
 * policy, and they do so before any backend call. Create starts from the backend's default
 * template built from fixed A4 options and merges the requested fields into it. Update merges its
 * changes into a copy of the template read under the template lock. After each write, the service
 * reads the backend again to confirm the result: fields that did not take effect, or a template
 * that is still listed, are reported instead of success.
 */
using System.Text.Json;
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Server;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Pflegt GREYHOUND-Vorlagen über das Backend. Ändern und Löschen einer Vorlage erfolgen
/// unter einer Sperre der Vorlage; danach wird geprüft, ob die Änderung wirksam wurde.
/// </summary>
public sealed class TemplateAdministrationService
{
    /// <summary>
    /// Display label passed to reference resolution and to the not-applied, incomplete and
    /// not-deleted results.
    /// </summary>
    private const string Label = "Vorlage";

    /// <summary>
    /// Passed as the read-only field set to every Merge call on the create and update paths.
    /// </summary>
    private static readonly string[] ReadOnlyFields = ["Created", "Modified"];

    /// <summary>
    /// Page options for the backend's default template used by create; 21.0 by 29.7 are the A4
    /// dimensions in centimetres.
    /// </summary>
    private static readonly Greyhound.Mcp.GreyhoundLib.Templates.RpcTemplateOptions A4 = new()
    {
        Width = 21.0,
        Height = 29.7,
        MarginLeft = 2.5,
        MarginTop = 2.0,
        MarginRight = 2.0,
        MarginBottom = 2.0
    };

    private readonly ITemplateAdministrationClient _client;
    private readonly ToolAccessPolicy _policy;
    private readonly MasterDataLock _templateLock;

    /// <summary>Erstellt den Verwaltungsdienst aus der GREYHOUND-Verbindung und der Zugriffsstufe.</summary>
    public TemplateAdministrationService(ITemplateAdministrationClient client, ToolAccessPolicy policy)
    {
        _client = client;
        _policy = policy;
        // The lock wraps the client's template lock and unlock calls, so edits and deletes run
        // between a LockAsync and an UnlockAsync for the same id.
        _templateLock = new MasterDataLock(
            (id, token) => _client.Template.LockAsync(id, token),
            (id, token) => _client.Template.UnlockAsync(id, token));
    }

    /// <summary>Listet Vorlagen, wahlweise gefiltert nach Gruppe, Nutzungsart und Name, auf Wunsch mit Inhalt.</summary>
    public async Task<IReadOnlyDictionary<string, object?>> ListTemplatesAsync(
        object? group,
        string? kind,
        string? query,
        bool includeContent,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Groups are loaded first because they are needed both to resolve the group filter and
            // to name the groups in each summary.
            var groups = await ListGroupsAsync(cancellationToken);
            // A null group means no group filter; otherwise the reference is resolved to a group
            // id against the visible groups.
            var groupRef = group is null ? null : (long?)MasterDataReferences.Resolve(group, groups, "Gruppe");
            // The kind is turned into a bit mask; Matches tests it with a bitwise AND, so a
            // template matches if it shares any bit with the mask.
            var kindMask = kind is null ? null : (long?)AdministrationValueLists.Kinds.For("kind").ToValue(kind);

            var templates = new List<Dictionary<string, object?>>();
            // The name filter runs on the cheap list entries before any per-template fetch; it is
            // a trimmed, case-insensitive substring test, and a blank query keeps every entry.
            var candidates = (await ListTemplateEntriesAsync(cancellationToken)).Where(entry =>
                string.IsNullOrWhiteSpace(query) || entry.Name.Contains(query.Trim(), StringComparison.OrdinalIgnoreCase));
            foreach (var entry in candidates)
            {
                // Group and kind are not in the list entries, so each candidate costs one full
                // GetAsync before the filter can be applied.
                var template = await BackendResponse.AsDictionaryAsync(_client.Template.GetAsync(entry.Id, cancellationToken));
                if (!Matches(template, groupRef, kindMask))
                {
                    continue;
                }

                var item = Summary(template, groups);
                if (includeContent)
                {
                    // Content parts are added only on request, which keeps the default listing
                    // small.
                    item["first_page"] = ContentParts.Stored(template, "First");
                    item["next_page"] = ContentParts.Stored(template, "Next");
                    item["content"] = ContentParts.Stored(template, "Content");
                }

                templates.Add(item);
            }

            return new Dictionary<string, object?> { ["count"] = templates.Count, ["templates"] = templates };
        }
        catch (Exception ex)
        {
            // Any failure, including a failed reference or kind resolution, becomes an error
            // result with a retry hint.
            return ServiceExecutionRules.ConvertException("list_templates", ex, "Check the group reference and kind, then retry.");
        }
    }

    /// <summary>Legt eine Vorlage aus dem GREYHOUND-Standard an. Nicht gelieferte Seiten und Layout bleiben unberührt.</summary>
    public async Task<IReadOnlyDictionary<string, object?>> CreateTemplateAsync(
        string name,
        TemplateContent content,
        bool createAnyway,
        CancellationToken cancellationToken = default)
    {
        if (ServiceExecutionRules.CheckPolicy(_policy, "create_template") is { } denied)
        {
            return denied;
        }

        try
        {
            ServiceExecutionRules.RequireNonEmpty(name, "name");
            var templates = await ListTemplateEntriesAsync(cancellationToken);
            // Names already used at the same level block creation unless createAnyway is set, in
            // which case the duplicate is created deliberately.
            if (MasterDataReferences.SameLevel(templates, name) is { Length: > 0 } duplicates && !createAnyway)
            {
                return MasterDataResults.DuplicateFound("template", duplicates.Select(MasterDataResults.Summary));
            }

            // Pages without a layout rule are rejected here, before any backend write.
            var pageFault = MissingPageLayout("create_template", content);
            if (pageFault is not null)
            {
                return pageFault;
            }

            var groups = await ListGroupsAsync(cancellationToken);
            var requested = ToChanges(content, groups);
            if (content.Groups is not null)
            {
                // When kinds are not supplied, the check runs against mask 0, because create has
                // no existing template to fall back on.
                GroupAssignments.RequireDefaultsWithinKinds(content.Groups, MasterDataPayload.Number(requested, "Kinds") ?? 0L);
            }

            // The name is added to the requested fields so that the read-back check also verifies
            // it.
            requested["Name"] = name.Trim();
            // The backend's default template is the base, so every field that is not requested
            // keeps its default value.
            var template = await BackendResponse.AsDictionaryAsync(_client.Template.GetDefaultAsync(A4, cancellationToken));
            var payload = MasterDataPayload.Merge(template, requested, ReadOnlyFields);
            // This runs after the merge so that the synchronisation flags of the supplied parts
            // override the values taken from the default template.
            KeepProvidedPartsAsGiven(payload, content);
            var response = await BackendResponse.AsDictionaryAsync(_client.Template.NewAsync(BackendResponse.AsApiPayload(payload), cancellationToken));
            // If the response carries no id, the new template is found by comparing the old list
            // with a refreshed list for the given name; if that also fails, the exception is
            // caught below and becomes an error result.
            var id = MasterDataPayload.Id(response) ??
                     MasterDataReferences.FindCreated(templates, await ListTemplateEntriesAsync(cancellationToken), name)
                     ?? throw new InvalidOperationException("GREYHOUND accepted the template creation but returned no ID and the new template could not be found in the refreshed list.");
            var created = await BackendResponse.AsDictionaryAsync(_client.Template.GetAsync(id, cancellationToken));
            // Compares the requested fields with the stored template and reports any mismatch
            // under the tool field names from FieldName.
            var unapplied = MasterDataPayload.NotAppliedOnCreate(requested, created, FieldName);
            if (unapplied.Length > 0)
            {
                return MasterDataResults.CreatedIncomplete("create_template", Label, id, unapplied);
            }

            return Describe("created", id, created, groups);
        }
        catch (Exception ex)
        {
            return ServiceExecutionRules.ConvertException("create_template", ex, "Check the template values and group references, then retry.");
        }
    }

    /// <summary>Ändert geprüfte Eigenschaften einer Vorlage; ungelieferte Seiten und Layout bleiben unberührt.</summary>
    public async Task<IReadOnlyDictionary<string, object?>> UpdateTemplateAsync(
        object template,
        string? name,
        TemplateContent content,
        CancellationToken cancellationToken = default)
    {
        if (ServiceExecutionRules.CheckPolicy(_policy, "update_template") is { } denied)
        {
            return denied;
        }

        // A call without a name and without content is answered without any backend request.
        if (name is null && content.IsEmpty)
        {
            return MasterDataResults.NothingToChange("update_template", "name, kinds, groups, font_name, font_size, paragraph_size or a content part");
        }

        try
        {
            if (name is not null)
            {
                ServiceExecutionRules.RequireNonEmpty(name, "name");
            }

            var pageFault = MissingPageLayout("update_template", content);
            if (pageFault is not null)
            {
                return pageFault;
            }

            var templates = await ListTemplateEntriesAsync(cancellationToken);
            var id = MasterDataReferences.Resolve(template, templates, Label);
            // The template's own id is passed so that keeping its current name is not counted as a
            // duplicate.
            if (name is not null &&
                MasterDataReferences.SameLevel(templates, name, null, id) is { Length: > 0 } duplicates)
            {
                return MasterDataResults.Duplicate("update_template", $"Es gibt bereits eine Vorlage '{name.Trim()}'.", duplicates.Select(MasterDataResults.Summary));
            }

            var groups = await ListGroupsAsync(cancellationToken);
            var changes = ToChanges(content, groups);
            if (name is not null)
            {
                changes["Name"] = name.Trim();
            }

            if (content.Groups is not null)
            {
                // This read happens outside the lock and is used only for validation. For kinds
                // the order is: supplied kinds, then current kinds, then 0; for example, supplying
                // only groups checks the defaults against the template's stored kinds.
                var current = await BackendResponse.AsDictionaryAsync(_client.Template.GetAsync(id, cancellationToken));
                GroupAssignments.RequireDefaultsWithinKinds(
                    content.Groups,
                    MasterDataPayload.Number(changes, "Kinds") ?? MasterDataPayload.Number(current, "Kinds") ?? 0L);
                // Replaces the Groups value built by ToChanges with one that keeps the system
                // default taken from the current assignment.
                changes["Groups"] = GroupAssignments.KeepSystemDefault(
                    GroupAssignments.ToBackend(content.Groups, groups),
                    current.GetValueOrDefault("Groups"));
            }

            // The template is read again inside the lock so the merge is based on the latest
            // state. An unlock failure comes back as a string rather than an exception and is
            // passed on as a warning.
            string? unlockError = await _templateLock.EditAsync(id, async () =>
            {
                var current = await BackendResponse.AsDictionaryAsync(_client.Template.GetAsync(id, cancellationToken));
                await _client.Template.PutAsync(BackendResponse.AsApiPayload(MasterDataPayload.Merge(current, changes, ReadOnlyFields)), cancellationToken);
            });
            // The verification read happens after the lock is released and is compared against the
            // changes that were sent.
            var fresh = await BackendResponse.AsDictionaryAsync(_client.Template.GetAsync(id, cancellationToken));
            var unapplied = MasterDataPayload.NotApplied(changes, fresh, FieldName);
            if (unapplied.Length > 0)
            {
                return MasterDataResults.NotApplied("update_template", Label, id, unapplied, unlockError);
            }

            var result = Describe("updated", id, fresh, groups);
            // HTML and text keys map to the same tool name, so Distinct reports a supplied
            // first_page once, not twice.
            result["updated_fields"] = changes.Keys.Select(FieldName).Distinct(StringComparer.Ordinal).ToArray();
            return MasterDataResults.WithUnlockWarning(result, unlockError);
        }
        catch (Exception ex)
        {
            return ServiceExecutionRules.ConvertException("update_template", ex, "Check the template reference and values, then retry.");
        }
    }

    /// <summary>Löscht eine Vorlage endgültig und prüft, ob sie danach nicht mehr gelistet wird.</summary>
    public async Task<IReadOnlyDictionary<string, object?>> DeleteTemplateAsync(object template, CancellationToken cancellationToken = default)
    {
        if (ServiceExecutionRules.CheckPolicy(_policy, "delete_template") is { } denied)
        {
            return denied;
        }

        try
        {
            var templates = await ListTemplateEntriesAsync(cancellationToken);
            var id = MasterDataReferences.Resolve(template, templates, Label);
            // The entry is captured before deletion so that its name can still be reported
            // afterwards.
            var current = templates.Single(entry => entry.Id == id);
            await _templateLock.DeleteAsync(id, () => _client.Template.DeleteAsync(id, cancellationToken));
            var remaining = await ListTemplateEntriesAsync(cancellationToken);
            // The refreshed list decides the outcome: if the id is still listed, the delete is
            // reported as not performed, even though the call itself did not fail.
            if (remaining.Any(entry => entry.Id == id))
            {
                return MasterDataResults.DeleteNotPerformed("delete_template", Label, id);
            }

            return new Dictionary<string, object?>
            {
                ["ok"] = true,
                ["status"] = "deleted",
                ["type"] = "template",
                ["id"] = id,
                ["name"] = current.Name
            };
        }
        catch (Exception ex)
        {
            return ServiceExecutionRules.ConvertException("delete_template", ex, "Check the template reference, then retry.");
        }
    }

    /// <summary>Prüft, ob eine Vorlage der gewünschten Gruppe und Nutzungsart dient.</summary>
    private static bool Matches(IReadOnlyDictionary<string, object?> template, long? groupRef, long? kindMask)
    {
        if (groupRef is not null && !AssignedGroups(template).Contains(groupRef.Value))
        {
            return false;
        }

        // A template without Kinds counts as 0 and never matches a kind filter. Example: with
        // kinds 5 and mask 4, 5 & 4 = 4, which is non-zero, so it matches.
        return kindMask is null || ((MasterDataPayload.Number(template, "Kinds") ?? 0L) & kindMask.Value) != 0;
    }

    /// <summary>Sammelt die zugeordneten Gruppen-IDs.</summary>
    private static long[] AssignedGroups(IReadOnlyDictionary<string, object?> template)
    {
        var value = template.GetValueOrDefault("Groups");
        // Any Groups value that is not a JSON array yields no assignments.
        var assignments = value is JsonElement element && element.ValueKind == JsonValueKind.Array
            ? element.EnumerateArray().Select(BackendResponse.AsDictionary)
            : [];
        // An assignment without GroupRef counts as id 0.
        return assignments.Select(assignment => MasterDataPayload.Number(assignment, "GroupRef") ?? 0L).ToArray();
    }

    /// <summary>Meldet, welche Seiten GREYHOUND mangels Layout-Regel ablehnt.</summary>
    private static Dictionary<string, object?>? MissingPageLayout(string tool, TemplateContent content)
    {
        // Only supplied first and next pages are checked, using an ordinal, case-sensitive search
        // for "#document". Null pages and the content part are never checked.
        var missing = new[] { ("first_page", content.FirstPage), ("next_page", content.NextPage) }
            .Where(page => page.Item2 is not null && !page.Item2.Contains("#document", StringComparison.Ordinal))
            .Select(page => page.Item1)
            .ToArray();
        return missing.Length == 0
            ? null
            : ErrorPayloads.General(
                tool,
                $"{string.Join(", ", missing)} enthält keine Layout-Regel #document; GREYHOUND lehnt solche Seiten ab.",
                "Omit the page to keep the default A4 layout, or start from an existing page: list_templates(query=..., include_content=true) returns first_page/next_page with the #document and #content rules and the [$Content] placeholder to keep.");
    }

    /// <summary>Sorgt dafür, dass GREYHOUND die gelieferten Seiten auch so verwendet.</summary>
    private static void KeepProvidedPartsAsGiven(Dictionary<string, object?> payload, TemplateContent content)
    {
        // Each supplied part sets only its own flag to 0; parts that were not supplied keep the
        // value from the default template.
        if (content.FirstPage is not null)
        {
            payload["FirstSynchronisation"] = 0;
        }

        if (content.NextPage is not null)
        {
            payload["NextSynchronisation"] = 0;
        }

        if (content.Content is not null)
        {
            payload["ContentSynchronisation"] = 0;
        }
    }

    /// <summary>Übersetzt die geprüften Formular-Felder in die Felder des Backend-Formulars.</summary>
    private static Dictionary<string, object?> ToChanges(TemplateContent content, IReadOnlyList<AssignmentDefinition> groups)
    {
        // Only supplied fields become keys, so both the not-applied check and updated_fields cover
        // only what the caller actually sent.
        var changes = new Dictionary<string, object?>(StringComparer.Ordinal);
        if (content.Kinds is not null)
        {
            changes["Kinds"] = AdministrationValueLists.Kinds.ToMask(content.Kinds);
        }

        if (content.Groups is not null)
        {
            // On the update path, this value is later replaced by the version that keeps the
            // system default.
            changes["Groups"] = GroupAssignments.ToBackend(content.Groups, groups);
        }

        if (content.FontName is not null)
        {
            changes["FontName"] = content.FontName;
        }

        if (content.FontSize is not null)
        {
            changes["FontSize"] = content.FontSize.Value;
        }

        if (content.ParagraphSize is not null)
        {
            changes["ParagraphSize"] = content.ParagraphSize.Value;
        }

        SetPart(changes, "First", content.FirstPage);
        SetPart(changes, "Next", content.NextPage);
        SetPart(changes, "Content", content.Content);
        return changes;
    }

    /// <summary>Trägt Text und zugehöriges HTML einer Seite ein.</summary>
    private static void SetPart(Dictionary<string, object?> changes, string part, string? value)
    {
        if (value is null)
        {
            return;
        }

        // A single supplied value is split into two backend fields, HTML data and text data, under
        // the part's prefix.
        var parts = ContentParts.From(value);
        changes[$"{part}HtmlData"] = parts.Html;
        changes[$"{part}TextData"] = parts.Text;
    }

    /// <summary>Fasst Kennung, Name, Nutzungsarten und Gruppen einer Vorlage zusammen.</summary>
    private static Dictionary<string, object?> Summary(IReadOnlyDictionary<string, object?> template, IReadOnlyList<AssignmentDefinition> groups)
    {
        return new Dictionary<string, object?>
        {
            ["id"] = MasterDataPayload.Number(template, "ID"),
            ["name"] = MasterDataPayload.Text(template, "Name"),
            ["kinds"] = AdministrationValueLists.Kinds.ToNames(MasterDataPayload.Number(template, "Kinds") ?? 0L),
            ["groups"] = GroupAssignments.Describe(template.GetValueOrDefault("Groups"), groups)
        };
    }

    /// <summary>Meldet das Ergebnis einer durchgeführten Änderung einschließlich Schrift und Absatzgröße.</summary>
    private static Dictionary<string, object?> Describe(string status, long id, IReadOnlyDictionary<string, object?> template, IReadOnlyList<AssignmentDefinition> groups)
    {
        var result = new Dictionary<string, object?> { ["ok"] = true, ["status"] = status, ["type"] = "template" };
        foreach (var (key, value) in Summary(template, groups))
        {
            result[key] = value;
        }

        // After the summary is copied, its id read from the template's ID field is overwritten
        // with the id the operation worked on.
        result["id"] = id;
        result["font_name"] = MasterDataPayload.Text(template, "FontName");
        result["font_size"] = MasterDataPayload.Number(template, "FontSize");
        result["paragraph_size"] = MasterDataPayload.Number(template, "ParagraphSize");
        return result;
    }

    /// <summary>Übersetzt ein Backend-Feld in den von der KI genutzten Feldnamen.</summary>
    private static string FieldName(string key) => key switch
    {
        "Name" => "name",
        "Kinds" => "kinds",
        "Groups" => "groups",
        "FontName" => "font_name",
        "FontSize" => "font_size",
        "ParagraphSize" => "paragraph_size",
        "FirstHtmlData" or "FirstTextData" => "first_page",
        "NextHtmlData" or "NextTextData" => "next_page",
        "ContentHtmlData" or "ContentTextData" => "content",
        _ => key
    };

    /// <summary>
    /// Loads the complete template list as id and name references; these are used for resolution,
    /// duplicate checks, finding a created template and confirming a deletion.
    /// </summary>
    private async Task<IReadOnlyList<AssignmentDefinition>> ListTemplateEntriesAsync(CancellationToken cancellationToken)
    {
        return MasterDataReferences.ToDefinitions(await BackendResponse.RawAsync(_client.Template.GetCompleteListAsync(cancellationToken)));
    }

    /// <summary>Lädt alle sichtbaren Gruppen als Namensreferenzen.</summary>
    private async Task<IReadOnlyList<AssignmentDefinition>> ListGroupsAsync(CancellationToken cancellationToken)
    {
        // The same conversion as for templates, applied to the backend's complete group list.
        return MasterDataReferences.ToDefinitions(await BackendResponse.RawAsync(_client.Group.GetCompleteListAsync(cancellationToken: cancellationToken)));
    }
}
