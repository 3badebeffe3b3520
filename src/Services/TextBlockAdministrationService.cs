/*
 * Implements creating, updating and deleting text blocks through the backend client. Each
 * operation first checks the tool access policy, and any failure inside is converted into a result
 * dictionary instead of being thrown. Each operation loads the complete text block list up front
 * to resolve references, parents and same-level names. Each one reads back after the backend call,
 * so the result reports what the server actually holds. Updates and deletes run through the shared
 * MasterDataLock, which wraps the backend lock and unlock calls around the work. FieldName turns
 * backend keys into the tool's parameter names for reporting.
 */
using System.Text.Json;

using Greyhound.Mcp.Client;
using Greyhound.Mcp.GreyhoundLib.Categories;
using Greyhound.Mcp.GreyhoundLib.TextBlocks;
using Greyhound.Mcp.Server;

namespace Greyhound.Mcp.Services;

public sealed class TextBlockAdministrationService
{
    /// <summary>
    /// Wraps the backend LockAsync/UnlockAsync per text block id; update uses EditAsync and delete
    /// uses DeleteAsync on it.
    /// </summary>
    private readonly MasterDataLock _textBlockLock;
    private readonly ITextBlockAdministrationClient client;
    private readonly ToolAccessPolicy policy;
    private const string Label = "Textbaustein";

    /// <summary>
    /// Passed to MasterDataPayload.Merge as the read-only set when the PUT payload is built from a
    /// freshly read record.
    /// </summary>
    private static readonly string[] ReadOnlyFields =
    [
        "Created", "Modified", "UsedCount", "LastUsed", "HtmlVariables", "TextVariables"
    ];

    public TextBlockAdministrationService(
        ITextBlockAdministrationClient client,
        ToolAccessPolicy policy)
    {
        this.client = client;
        this.policy = policy;
        _textBlockLock = new MasterDataLock(
            (textBlockId, cancellationToken) => client.TextBlock.LockAsync(textBlockId, cancellationToken),
            (textBlockId, cancellationToken) => client.TextBlock.UnlockAsync(textBlockId, cancellationToken));
    }

    public async Task<IReadOnlyDictionary<string, object?>> CreateTextBlockAsync(
        string name,
        object? parent,
        IReadOnlyList<object> categories,
        TextBlockContent content,
        bool createAnyway,
        CancellationToken cancellationToken = default)
    {
        // The policy check sits outside the try, so a denial is returned as is and never goes
        // through ConvertException.
        if (ServiceExecutionRules.CheckPolicy(policy, "create_textblock") is { } denied)
            return denied;

        try
        {
            ServiceExecutionRules.RequireNonEmpty(name, nameof(name));
            // This snapshot serves three uses: parent resolution, the duplicate check, and the
            // "before" list for FindCreated if the backend returns no ID.
            IReadOnlyList<AssignmentDefinition> existing = await ListTextBlocksAsync(cancellationToken);
            long? parentRef = MasterDataReferences.ResolveParent(parent, existing, Label);

            AssignmentDefinition[] matches = MasterDataReferences.SameLevel(existing, name, parentRef);
            // Duplicates are counted only among entries under the same parent; createAnyway skips
            // the check, and returning here avoids fetching categories at all.
            if (matches.Length > 0 && !createAnyway)
                return MasterDataResults.DuplicateFound(
                    "textblock", matches.Select(MasterDataResults.Summary));

            IReadOnlyList<AssignmentDefinition> categoryDefinitions = await ListCategoriesAsync(cancellationToken);
            long[]? categoryRefs = MasterDataCategories.ResolveOrDefault(categories, categoryDefinitions);
            // A null from ResolveOrDefault stops creation, and the available category definitions
            // are returned so a choice can be made.
            if (categoryRefs is null)
                return MasterDataResults.NeedCategories("textblock", categoryDefinitions);

            // The content keys come first and the fixed fields are set on top. ParentRef is added
            // only when a parent resolved, so a root-level block carries no ParentRef key.
            Dictionary<string, object?> payload = content.ToChanges();
            payload["Name"] = name.Trim();
            payload["WorkSpace"] = 0;
            payload["CategoryRefs"] = categoryRefs;
            payload["Synchronisation"] = 0;
            if (parentRef is not null)
                payload["ParentRef"] = parentRef;

            IReadOnlyDictionary<string, object?> response = await BackendResponse.AsDictionaryAsync<long?>(
                client.TextBlock.NewAsync(BackendResponse.AsApiPayload(payload), cancellationToken));

            // If the response has no ID, the list is fetched again and compared with the earlier
            // snapshot to find the new entry by name and parent. If that also fails, the throw is
            // caught below and converted.
            long id = MasterDataPayload.Id(response) ??
                MasterDataReferences.FindCreated(existing, await ListTextBlocksAsync(cancellationToken), name, parentRef)
                ?? throw new InvalidOperationException(
                    "GREYHOUND accepted the text block creation but returned no ID and the new text block could not be found in the refreshed list.");

            IReadOnlyDictionary<string, object?> item = await ReadAsync(id, cancellationToken);
            // Fields of the sent payload that the read-back record does not reflect are reported,
            // under their tool names, as an incomplete creation rather than a success.
            string[] incomplete = MasterDataPayload.NotAppliedOnCreate(payload, item, FieldName);
            return incomplete.Length == 0
                ? Describe("created", id, item)
                : MasterDataResults.CreatedIncomplete("create_textblock", Label, id, incomplete);
        }
        catch (Exception exception)
        {
            return ServiceExecutionRules.ConvertException(
                "create_textblock",
                exception,
                "Check the text block values and references, then retry.");
        }
    }

    public async Task<IReadOnlyDictionary<string, object?>> UpdateTextBlockAsync(
        object textBlock,
        string? name,
        object? parent,
        IReadOnlyList<object>? categories,
        TextBlockContent content,
        CancellationToken cancellationToken = default)
    {
        if (ServiceExecutionRules.CheckPolicy(policy, "update_textblock") is { } denied)
            return denied;

        // Each null argument means "leave unchanged", and this check runs before any backend call.
        // An empty-string name is not null, so it passes here and is rejected by RequireNonEmpty.
        if (name is null && parent is null && categories is null && content.IsEmpty)
            return MasterDataResults.NothingToChange(
                "update_textblock",
                "name, parent, categories, subject, content, keywords, shortcut or auto_text");

        try
        {
            if (name is not null)
                ServiceExecutionRules.RequireNonEmpty(name, nameof(name));

            IReadOnlyList<AssignmentDefinition> existing = await ListTextBlocksAsync(cancellationToken);
            long id = MasterDataReferences.Resolve(textBlock, existing, Label);
            // Single throws if the resolved id is not in the list; the catch below converts that.
            AssignmentDefinition current = existing.Single(entry => entry.Id == id);

            bool parentChanged = parent is not null;
            // Without a parent argument, newParent is the current parent, so the duplicate check
            // below looks at the block's present level.
            long? newParent = parentChanged
                ? MasterDataReferences.ResolveParent(parent, existing, Label)
                : MasterDataReferences.ParentOf(current);
            // Rejects a move onto itself, or onto an entry for which IsDescendant(newParent, id)
            // holds; a move to the root (null) is always allowed.
            if (parentChanged && newParent is not null &&
                (newParent == id || MasterDataReferences.IsDescendant(newParent.Value, id, existing)))
                return MasterDataResults.MovedBelowItself("update_textblock", Label, id);

            string effectiveName = name?.Trim() ?? current.Name;
            AssignmentDefinition[] matches = MasterDataReferences.SameLevel(existing, effectiveName, newParent, id);
            // Only a rename or move can trigger the duplicate result, so a content-only update is
            // not blocked by an existing same-level clash.
            if ((name is not null || parentChanged) && matches.Length > 0)
                return MasterDataResults.Duplicate(
                    "update_textblock",
                    "Auf dieser Ebene gibt es bereits einen Textbaustein '" + effectiveName + "'.",
                    matches.Select(MasterDataResults.Summary));

            var changes = content.ToChanges();
            if (name is not null)
                changes["Name"] = effectiveName;
            if (parentChanged)
                changes["ParentRef"] = newParent.GetValueOrDefault();
            if (categories is not null)
                changes["CategoryRefs"] = MasterDataCategories.ResolveRequired(
                    categories, await ListCategoriesAsync(cancellationToken));

            // The record is read again inside the lock, so the merge starts from the server's
            // current state, not the earlier list snapshot. Any unlock error string is forwarded
            // into every result below.
            string? unlockError = await _textBlockLock.EditAsync(id, async () =>
            {
                IReadOnlyDictionary<string, object?> current = await ReadAsync(id, cancellationToken);
                await client.TextBlock.PutAsync(
                    BackendResponse.AsApiPayload(MasterDataPayload.Merge(current, changes, ReadOnlyFields)),
                    cancellationToken);
            });

            IReadOnlyDictionary<string, object?> item = await ReadAsync(id, cancellationToken);
            // Verifies the write by comparing each change with a fresh read; any field that did
            // not stick turns the result into NotApplied.
            string[] notApplied = MasterDataPayload.NotApplied(changes, item, FieldName);
            if (notApplied.Length > 0)
                return MasterDataResults.NotApplied("update_textblock", Label, id, notApplied, unlockError);

            Dictionary<string, object?> result = Describe("updated", id, item);
            // Distinct is needed because TextData and HtmlData both map to "content"; for example,
            // a content change lists "content" once.
            result["updated_fields"] = changes.Keys.Select(FieldName).Distinct(StringComparer.Ordinal).ToArray();
            return MasterDataResults.WithUnlockWarning(result, unlockError);
        }
        catch (Exception exception)
        {
            return ServiceExecutionRules.ConvertException(
                "update_textblock",
                exception,
                "Check the text block reference and values, then retry.");
        }
    }

    public async Task<IReadOnlyDictionary<string, object?>> DeleteTextBlockAsync(
        object textBlock,
        CancellationToken cancellationToken = default)
    {
        if (ServiceExecutionRules.CheckPolicy(policy, "delete_textblock") is { } denied)
            return denied;

        try
        {
            IReadOnlyList<AssignmentDefinition> existing = await ListTextBlocksAsync(cancellationToken);
            long id = MasterDataReferences.Resolve(textBlock, existing, Label);
            AssignmentDefinition current = existing.Single(entry => entry.Id == id);

            // Deletion is refused while entries have this block as parent, listing those children.
            AssignmentDefinition[] children = MasterDataReferences.ChildrenOf(id, existing);
            if (children.Length > 0)
                return MasterDataResults.HasChildren(
                    "delete_textblock",
                    Label,
                    current,
                    children,
                    "Delete or move the contained text blocks first (update_textblock with parent), then retry.");

            await _textBlockLock.DeleteAsync(id, () => client.TextBlock.DeleteAsync(id, cancellationToken));

            // Success is decided by absence from a refreshed list: if the id is still present,
            // DeleteNotPerformed is returned even though the delete call did not throw.
            IReadOnlyList<AssignmentDefinition> afterwards = await ListTextBlocksAsync(cancellationToken);
            return afterwards.Any(entry => entry.Id == id)
                ? MasterDataResults.DeleteNotPerformed("delete_textblock", Label, id)
                : new Dictionary<string, object?>
                {
                    ["ok"] = true,
                    ["status"] = "deleted",
                    ["type"] = "textblock",
                    ["id"] = id,
                    ["name"] = current.Name,
                    ["path"] = current.Path
                };
        }
        catch (Exception exception)
        {
            return ServiceExecutionRules.ConvertException(
                "delete_textblock",
                exception,
                "Check the text block reference, then retry.");
        }
    }

    /// <summary>
    /// Builds the success shape from a read-back record; ParentRef is passed through
    /// NormalizeParent before being reported.
    /// </summary>
    private static Dictionary<string, object?> Describe(string status, long id, IReadOnlyDictionary<string, object?> textBlock) =>
        new()
        {
            ["ok"] = true,
            ["status"] = status,
            ["type"] = "textblock",
            ["id"] = id,
            ["name"] = MasterDataPayload.Text(textBlock, "Name"),
            ["path"] = MasterDataPayload.Text(textBlock, "Path"),
            ["parent_ref"] = MasterDataReferences.NormalizeParent(MasterDataPayload.Number(textBlock, "ParentRef")),
            ["category_refs"] = MasterDataPayload.LongList(textBlock.GetValueOrDefault("CategoryRefs")),
            ["subject"] = MasterDataPayload.Text(textBlock, "Subject")
        };

    /// <summary>
    /// Maps backend keys to tool parameter names; unknown keys pass through unchanged, e.g.
    /// "WorkSpace" stays "WorkSpace".
    /// </summary>
    private static string FieldName(string key) => key switch
    {
        "Name" => "name",
        "ParentRef" => "parent",
        "CategoryRefs" => "categories",
        "Subject" => "subject",
        "TextData" or "HtmlData" => "content",
        "KeyWords" => "keywords",
        "ShortCut" => "shortcut",
        "AutoText" => "auto_text",
        _ => key
    };

    private async Task<IReadOnlyDictionary<string, object?>> ReadAsync(long id, CancellationToken cancellationToken) =>
        await BackendResponse.AsDictionaryAsync(client.TextBlock.GetAsync(id, false, cancellationToken));

    /// <summary>
    /// The complete list feeds reference resolution, parent checks, duplicate checks and the
    /// after-delete confirmation.
    /// </summary>
    private async Task<IReadOnlyList<AssignmentDefinition>> ListTextBlocksAsync(CancellationToken cancellationToken) =>
        MasterDataReferences.ToDefinitions(await BackendResponse.RawAsync(
            client.TextBlock.GetCompleteListAsync(null, cancellationToken)));

    private async Task<IReadOnlyList<AssignmentDefinition>> ListCategoriesAsync(CancellationToken cancellationToken) =>
        MasterDataReferences.ToDefinitions(await BackendResponse.RawAsync(
            client.Category.GetListAsync(null, cancellationToken)));
}
