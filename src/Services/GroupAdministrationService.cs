/*
 * Exposes create, update and delete operations for groups against the GREYHOUND backend, each
 * gated first by the tool access policy and turning any exception into an error result dictionary.
 * Each operation fetches the complete group list to resolve references, detect same-level name
 * clashes and parent cycles, then writes through the client and reads the record back. After each
 * write, the catalog loader reloads the groups so the startup snapshot stays current. Updates and
 * deletes go through a MasterDataLock built from the client's group lock and unlock calls, and
 * results report requested fields the backend did not store.
 */
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Server;

namespace Greyhound.Mcp.Services
{
    /// <summary>
    /// Groups are picked up once at startup; every write refreshes that snapshot.
    /// </summary>
    public sealed class GroupAdministrationService
    {
        private IGroupAdministrationClient _client;
        private StartupCatalogLoader _catalogLoader;
        private ToolAccessPolicy _policy;
        private const string Label = "Gruppe";
        private readonly MasterDataLock _groupLock;
        /// <summary>
        /// Handed to MasterDataPayload.Merge together with the stored record and the requested
        /// changes when an update is written back.
        /// </summary>
        static readonly string[] ReadOnlyFields = ["Created", "Modified"];

        public GroupAdministrationService(IGroupAdministrationClient client, StartupCatalogLoader catalogLoader, ToolAccessPolicy policy)
        {
            _client = client;
            _catalogLoader = catalogLoader;
            _policy = policy;
            // The lambdas read _client when they run, so locking and unlocking go through the same
            // client as every other call here.
            _groupLock = new MasterDataLock(
                (lockId, cancellationToken) => _client.Group.LockAsync(lockId, cancellationToken),
                (lockId, cancellationToken) => _client.Group.UnlockAsync(lockId, cancellationToken));
        }

        public async Task<IReadOnlyDictionary<string, object?>> CreateGroupAsync(string name, object? parent, IReadOnlyList<object?>? categories, GroupFields fields, bool createAnyway, CancellationToken cancellationToken = default)
        {
            // The policy check sits outside the try, so a denying verdict is returned as it is and
            // never passes through ConvertException.
            var policyVerdict = ServiceExecutionRules.CheckPolicy(_policy, "create_group", false);
            if (policyVerdict is not null)
                return policyVerdict;
            try
            {
                ServiceExecutionRules.RequireNonEmpty(name, "name");
                // This one list serves parent resolution and duplicate detection, and is the
                // before-snapshot that FindCreated compares against.
                var groups = await ListGroupsAsync(cancellationToken);
                var parentRef = MasterDataReferences.ResolveParent(parent, groups, Label);
                var existing = MasterDataReferences.SameLevel(groups, name, parentRef);
                // Example: a group with the same name already under the same parent makes existing
                // non-empty; unless createAnyway is set, the call returns the matches and writes
                // nothing.
                if (existing.Length > 0 && !createAnyway)
                    return MasterDataResults.DuplicateFound("group", existing.Select(MasterDataResults.Summary));
                var categoryEntries = await ListCategoriesAsync(cancellationToken);
                // A null result means no category set could be settled on, so the caller gets the
                // available categories back instead of a created group.
                var categoryRefs = MasterDataCategories.ResolveOrDefault(categories, categoryEntries);
                if (categoryRefs is null)
                    return MasterDataResults.NeedCategories("group", categoryEntries);
                var changes = fields.ToChanges();
                // These keys are set after ToChanges, so they override any same-named keys from
                // fields; ParentRef is added only when a parent resolved, so a top-level group
                // omits it.
                changes["Name"] = name.Trim();
                changes["WorkSpace"] = 0;
                changes["CategoryRefs"] = categoryRefs;
                if (parentRef is not null)
                    changes["ParentRef"] = parentRef;
                var returned = await BackendResponse.AsDictionaryAsync(_client.Group.NewAsync(BackendResponse.AsApiPayload(changes), cancellationToken));
                // When the response carries no ID, the list is fetched again and compared with the
                // earlier snapshot to find the new entry by name and parent; if both fail, the
                // catch turns the exception into an error result even though the backend accepted
                // the creation.
                var id = MasterDataPayload.Id(returned) ?? MasterDataReferences.FindCreated(groups, await ListGroupsAsync(cancellationToken), name, parentRef)
                    ?? throw new InvalidOperationException("GREYHOUND accepted the group creation but returned no ID and the new group could not be found in the refreshed list.");
                var created = await BackendResponse.AsDictionaryAsync(_client.Group.GetAsync(id, cancellationToken));
                // The reload happens before the field check, so the snapshot is refreshed even
                // when the result reports an incomplete creation.
                await _catalogLoader.LoadGroupsAsync(cancellationToken);
                var notApplied = MasterDataPayload.NotAppliedOnCreate(changes, created, FieldName);
                if (notApplied.Length > 0)
                    return MasterDataResults.CreatedIncomplete("create_group", Label, id, notApplied);
                return Describe("created", id, created);
            }
            catch (Exception exception)
            {
                return ServiceExecutionRules.ConvertException("create_group", exception, "Check the group values and references, then retry.");
            }
        }

        public async Task<IReadOnlyDictionary<string, object?>> UpdateGroupAsync(object group, string? name, object? parent, IReadOnlyList<object?>? categories, GroupFields fields, CancellationToken cancellationToken = default)
        {
            var policyVerdict = ServiceExecutionRules.CheckPolicy(_policy, "update_group", false);
            if (policyVerdict is not null)
                return policyVerdict;
            // Runs before the try and before any backend call; fields.IsEmpty covers the optional
            // parameters not named here.
            if (name is null && parent is null && categories is null && fields.IsEmpty)
                return MasterDataResults.NothingToChange("update_group", "name, email, parent, categories, description, phone, fax, mobile, postal_address or force_topic");
            try
            {
                if (name is not null)
                    ServiceExecutionRules.RequireNonEmpty(name, "name");
                var groups = await ListGroupsAsync(cancellationToken);
                var id = MasterDataReferences.Resolve(group, groups, Label);
                // Single expects the resolved id to be present exactly once in the list; anything
                // else throws and ends in the catch below.
                var current = groups.Single(entry => entry.Id == id);
                var assignsParent = parent is not null;
                // Without a parent argument the current parent is kept, so the name clash check
                // runs against the group's existing level.
                var newParent = assignsParent ? MasterDataReferences.ResolveParent(parent, groups, Label) : MasterDataReferences.ParentOf(current);
                // Example: moving group 5 under itself or under any of its descendants would form
                // a cycle and is refused; a null parent (top level) is never checked here.
                if (assignsParent && newParent is not null && (newParent == id || MasterDataReferences.IsDescendant(newParent.Value, id, groups)))
                    return MasterDataResults.MovedBelowItself("update_group", Label, id);
                var effectiveName = name?.Trim() ?? current.Name;
                var sameLevel = MasterDataReferences.SameLevel(groups, effectiveName, newParent, id);
                // The clash only blocks when the name or parent is actually being changed, so an
                // update touching other fields is not refused over an existing same-level match.
                if ((name is not null || assignsParent) && sameLevel.Length > 0)
                    return MasterDataResults.Duplicate("update_group", $"Auf dieser Ebene gibt es bereits eine Gruppe '{effectiveName}'.", sameLevel.Select(MasterDataResults.Summary));
                var changes = fields.ToChanges();
                if (name is not null)
                    changes["Name"] = effectiveName;
                if (assignsParent)
                    changes["ParentRef"] = newParent.GetValueOrDefault();
                if (categories is not null)
                    changes["CategoryRefs"] = MasterDataCategories.ResolveRequired(categories, await ListCategoriesAsync(cancellationToken));
                // The record is re-read within the locked edit so the merge starts from the stored
                // state at write time, not from the earlier list. The unlock error is not thrown;
                // it is carried into the result below.
                var unlockError = await _groupLock.EditAsync(id, async () =>
                {
                    var stored = await BackendResponse.AsDictionaryAsync(_client.Group.GetAsync(id, cancellationToken));
                    await _client.Group.PutAsync(BackendResponse.AsApiPayload(MasterDataPayload.Merge(stored, changes, ReadOnlyFields)), cancellationToken);
                });
                // Reading back after the edit lets the requested changes be compared with what the
                // backend actually stored.
                var after = await BackendResponse.AsDictionaryAsync(_client.Group.GetAsync(id, cancellationToken));
                await _catalogLoader.LoadGroupsAsync(cancellationToken);
                var rejected = MasterDataPayload.NotApplied(changes, after, FieldName);
                if (rejected.Length > 0)
                    return MasterDataResults.NotApplied("update_group", Label, id, rejected, unlockError);
                var result = Describe("updated", id, after);
                // Lists the requested keys under their tool names, for example ParentRef becomes
                // parent.
                result["updated_fields"] = changes.Keys.Select(FieldName).ToArray();
                return MasterDataResults.WithUnlockWarning(result, unlockError);
            }
            catch (Exception exception)
            {
                return ServiceExecutionRules.ConvertException("update_group", exception, "Check the group reference and values, then retry.");
            }
        }

        public async Task<IReadOnlyDictionary<string, object?>> DeleteGroupAsync(object group, CancellationToken cancellationToken = default)
        {
            var policyVerdict = ServiceExecutionRules.CheckPolicy(_policy, "delete_group", false);
            if (policyVerdict is not null)
                return policyVerdict;
            try
            {
                var groups = await ListGroupsAsync(cancellationToken);
                var id = MasterDataReferences.Resolve(group, groups, Label);
                var current = groups.Single(entry => entry.Id == id);
                var children = MasterDataReferences.ChildrenOf(id, groups);
                // A group with subgroups is not deleted; the result names the children so they can
                // be moved or removed first.
                if (children.Length > 0)
                    return MasterDataResults.HasChildren("delete_group", Label, current, children, "Delete or move the subgroups first (update_group with parent), then retry.");
                await _groupLock.DeleteAsync(id, () => _client.Group.DeleteAsync(id, cancellationToken));
                // Success is judged by the group's absence from a fresh list, not by the delete
                // call returning, so a silently ignored delete is reported as not performed.
                var remaining = await ListGroupsAsync(cancellationToken);
                await _catalogLoader.LoadGroupsAsync(cancellationToken);
                if (remaining.Any(entry => entry.Id == id))
                    return MasterDataResults.DeleteNotPerformed("delete_group", Label, id);
                // Name and path come from the pre-delete snapshot, since the record can no longer
                // be read.
                return new Dictionary<string, object?>
                {
                    ["ok"] = true,
                    ["status"] = "deleted",
                    ["type"] = "group",
                    ["id"] = id,
                    ["name"] = current.Name,
                    ["path"] = current.Path
                };
            }
            catch (Exception exception)
            {
                return ServiceExecutionRules.ConvertException("delete_group", exception, "Check the group reference, then retry.");
            }
        }

        /// <summary>
        /// Missing text fields become empty strings and ForceTopic false, while name, path and
        /// email stay null when absent.
        /// </summary>
        private static Dictionary<string, object?> Describe(string status, long id, IReadOnlyDictionary<string, object?> group) => new()
        {
            ["ok"] = true,
            ["status"] = status,
            ["type"] = "group",
            ["id"] = id,
            ["name"] = MasterDataPayload.Text(group, "Name"),
            ["path"] = MasterDataPayload.Text(group, "Path"),
            ["email"] = MasterDataPayload.Text(group, "Email"),
            ["parent_ref"] = MasterDataReferences.NormalizeParent(MasterDataPayload.Number(group, "ParentRef")),
            ["category_refs"] = MasterDataPayload.LongList(group.GetValueOrDefault("CategoryRefs")),
            ["description"] = MasterDataPayload.Text(group, "Description") ?? string.Empty,
            ["phone"] = MasterDataPayload.Text(group, "Phone") ?? string.Empty,
            ["fax"] = MasterDataPayload.Text(group, "Fax") ?? string.Empty,
            ["mobile"] = MasterDataPayload.Text(group, "Mobile") ?? string.Empty,
            ["postal_address"] = MasterDataPayload.Text(group, "PostalAddress") ?? string.Empty,
            ["force_topic"] = MasterDataPayload.Flag(group, "ForceTopic") ?? false
        };

        /// <summary>
        /// Maps backend keys to the tool's parameter names for result messages; unknown keys pass
        /// through unchanged.
        /// </summary>
        private static string FieldName(string key) => key switch
        {
            "Name" => "name",
            "ParentRef" => "parent",
            "CategoryRefs" => "categories",
            "Email" => "email",
            "Description" => "description",
            "Phone" => "phone",
            "Fax" => "fax",
            "Mobile" => "mobile",
            "PostalAddress" => "postal_address",
            "ForceTopic" => "force_topic",
            _ => key
        };

        /// <summary>
        /// Groups come from the complete list and categories from the plain list call; both are
        /// turned into AssignmentDefinition lists for reference resolution.
        /// </summary>
        private async Task<IReadOnlyList<AssignmentDefinition>> ListGroupsAsync(CancellationToken cancellationToken) => MasterDataReferences.ToDefinitions(await BackendResponse.RawAsync(_client.Group.GetCompleteListAsync(cancellationToken: cancellationToken)));
        private async Task<IReadOnlyList<AssignmentDefinition>> ListCategoriesAsync(CancellationToken cancellationToken) => MasterDataReferences.ToDefinitions(await BackendResponse.RawAsync(_client.Category.GetListAsync(cancellationToken: cancellationToken)));

    }
}
