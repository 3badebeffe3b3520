/*
 * Creates, updates, deletes and reads filters in the GREYHOUND backend. It turns tool-level
 * arguments into the backend's field dictionary and turns a stored filter back into a readable
 * result dictionary. Create, update and delete first check the access policy. Each public method
 * resolves name-or-ID references against a freshly fetched filter list and returns any exception
 * from its main body as a converted error result. Edits and position moves run inside a per-ID
 * lock, and every write is followed by a re-read, so values the backend ignored are reported as
 * not applied.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using Greyhound.Mcp.Client;
using Greyhound.Mcp.GreyhoundLib.Categories;
using Greyhound.Mcp.GreyhoundLib.Colors;
using Greyhound.Mcp.GreyhoundLib.Groups;
using Greyhound.Mcp.GreyhoundLib.Filters;
using Greyhound.Mcp.GreyhoundLib.Topics;
using Greyhound.Mcp.GreyhoundLib.Users;
using Greyhound.Mcp.GreyhoundLib.UserFields;
using Greyhound.Mcp.Server;
using Microsoft.Extensions.Logging;

namespace Greyhound.Mcp.Services;

public sealed class FilterAdministrationService
{
    private IFilterAdministrationClient _client;
    private ToolAccessPolicy _policy;
    /// <summary>
    /// Kind label handed to every reference lookup and completion result in this class.
    /// </summary>
    private const string Label = "Filter";

    /// <summary>
    /// Each kind X here corresponds to backend fields XRefs and LoadXs; AddCreateDefaults,
    /// SetReferences and Describe build those field names from this list.
    /// </summary>
    private static readonly string[] ReferenceKinds = ["Group", "User", "Topic", "Color"];

    /// <summary>
    /// Bit values of the Options field; Describe turns them into the "counts" list.
    /// </summary>
    private static readonly FlagSet Counts = new ("counts",
        ("total", 1),
        ("unread", 2));

    /// <summary>
    /// Excluded when the stored filter is merged with changes and written back, so these fields are
    /// not sent in the update payload.
    /// </summary>
    private static readonly string[] ReadOnlyFields = ["Created", "Modified"];

    /// <summary>
    /// Wraps every edit, move and delete of one filter ID in the backend's lock and unlock calls.
    /// </summary>
    private readonly MasterDataLock _filterLock;

    /// <summary>
    /// Written to a LoadXs field whenever the matching reference list is set, and compared against
    /// by Describe to fill "replaces_selection".
    /// </summary>
    private const long LoadReferencesAlways = 2;

    /// <summary>
    /// Equals total (1) | unread (2), so a new filter counts both.
    /// </summary>
    private const long CountTotalAndUnread = 3;

    public FilterAdministrationService(
        IFilterAdministrationClient client,
        ToolAccessPolicy policy)
    {
        _client = client;
        _policy = policy;
        // The delegates read _client at call time, so the lock always uses the client this
        // instance holds.
        _filterLock = new MasterDataLock(
            (id, token) => _client.Filter.LockAsync(id, token),
            (id, token) => _client.Filter.UnlockAsync(id, token));
    }

    /// <summary>
    /// Validates, checks for same-level duplicates, builds the change dictionary, creates the
    /// filter, then optionally moves it and verifies every requested value against a re-read.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, object?>> CreateFilterAsync(
        string name,
        object? parent,
        IReadOnlyList<object> categories,
        FilterCriteria criteria,
        AdvancedFilterCriteria advanced,
        bool createAnyway,
        FilterAppearance? appearance = null,
        CancellationToken cancellationToken = default)
    {
        // A policy denial is returned as a result before any backend request is made.
        if (ServiceExecutionRules.CheckPolicy(_policy, "create_filter", false) is { } denied)
        {
            return denied;
        }

        try
        {
            ServiceExecutionRules.RequireNonEmpty(name, "name");
            // This one list serves parent resolution, duplicate search, icon source, position
            // reference and the "before" snapshot used to find the new ID.
            var filters = await ListFiltersAsync(cancellationToken);
            var parentRef = MasterDataReferences.ResolveParent(parent, filters, Label);
            var duplicates = MasterDataReferences.SameLevel(filters, name, parentRef);
            // Duplicates only block creation when createAnyway is false; with it true they are
            // ignored entirely.
            if (duplicates.Length > 0 && !createAnyway)
            {
                return MasterDataResults.DuplicateFound("filter", duplicates.Select(MasterDataResults.Summary));
            }
            var references = await LoadReferencesAsync(cancellationToken);
            // A null result means no category could be resolved or defaulted, so the caller gets
            // the available categories instead of an error.
            var categoryRefs = MasterDataCategories.ResolveOrDefault(categories, references.Categories);
            if (categoryRefs is null)
            {
                return MasterDataResults.NeedCategories("filter", references.Categories);
            }
            // Resolved before anything is written, so an invalid position reference throws before
            // the filter exists.
            var positionReference = ResolvePositionReference(
                appearance?.Position, filters, parentRef);

            // An empty stored dictionary makes flags and search start from zero instead of from an
            // existing filter.
            var changes = ToChanges(criteria, advanced, references, new Dictionary<string, object?>());
            // Runs after ToChanges and uses TryAdd, so a LoadXs or Options value already set by
            // the criteria is kept.
            AddCreateDefaults(changes);
            if (appearance?.IconFrom is not null)
            {
                changes["Icon"] = await IconAsync(appearance.IconFrom, filters, cancellationToken);
            }
            changes["Name"] = name.Trim();
            changes["WorkSpace"] = 0;
            changes["CategoryRefs"] = categoryRefs;
            if (parentRef is not null)
            {
                changes["ParentRef"] = parentRef;
            }

            var created = await BackendResponse.AsDictionaryAsync(
                _client.Filter.NewAsync(BackendResponse.AsApiPayload(changes), cancellationToken));
            // When the response carries no ID, the new filter is searched by name and parent in a
            // diff of the old and a refreshed list; if that also fails, the thrown exception
            // becomes an error result in the catch below.
            var id = MasterDataPayload.Id(created)
                     ?? MasterDataReferences.FindCreated(filters, await ListFiltersAsync(cancellationToken), name, parentRef)
                     ?? throw new InvalidOperationException(
                         "GREYHOUND accepted the filter creation but returned no ID and the new filter could not be found in the refreshed list.");

            // Re-read so the comparison below uses what the backend actually stored, not what was
            // sent.
            var filter = await BackendResponse.AsDictionaryAsync(_client.Filter.GetAsync(id, cancellationToken));

            // FieldName maps backend keys to tool argument names, so the report lists names the
            // caller used.
            var notApplied = MasterDataPayload.NotAppliedOnCreate(changes, filter, FieldName);
            string? unlockWarning = null;
            // The position can only be set once the filter exists; targetIndex is assigned inside
            // the closure and read after EditAsync has returned.
            if (appearance?.Position is not null)
            {
                var targetIndex = 0;
                unlockWarning = await _filterLock.EditAsync(id, async () =>
                {
                    targetIndex = await MoveAsync(
                        id, parentRef, appearance.Position, positionReference, cancellationToken);
                });
                // Checked after the lock is released by re-reading the sibling order; a mismatch
                // adds "position" to the missing items.
                if (!await IsPlacedAsync(id, parentRef, targetIndex, cancellationToken))
                {
                    notApplied = [.. notApplied, "position"];
                }
            }
            // The filter exists at this point, so an incomplete create still reports its ID rather
            // than a plain error.
            if (notApplied.Length > 0)
            {
                return MasterDataResults.CreatedIncomplete(
                    "create_filter", Label, id, notApplied);
            }

            return MasterDataResults.WithUnlockWarning(
                await WithPositionAsync(
                    Describe("created", id, filter, references),
                    id, parentRef, cancellationToken),
                unlockWarning);
        }
        catch (Exception exception)
        {
            return ServiceExecutionRules.ConvertException(
                "create_filter", exception, "Check the filter values and references, then retry.");
        }
    }

    /// <summary>
    /// Resolves the filter, validates parent and name, computes changes against the stored filter,
    /// then writes and moves under the lock and verifies the result by re-reading.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, object?>> UpdateFilterAsync(
        object filter,
        string? name,
        object? parent,
        IReadOnlyList<object>? categories,
        FilterCriteria criteria,
        AdvancedFilterCriteria advanced,
        FilterAppearance? appearance = null,
        CancellationToken cancellationToken = default)
    {
        if (ServiceExecutionRules.CheckPolicy(_policy, "update_filter", false) is { } denied)
        {
            return denied;
        }
        // With every argument null or empty (a null appearance counts as empty), the method
        // returns before touching the backend.
        if (name is null && parent is null && categories is null && criteria.IsEmpty && advanced.IsEmpty
            && (appearance?.IsEmpty ?? true))
        {
            return MasterDataResults.NothingToChange("update_filter",
                "name, parent, categories, icon, position or at least one filter criterion");
        }

        try
        {
            // Name is only validated when it is being changed.
            if (name is not null)
            {
                ServiceExecutionRules.RequireNonEmpty(name, "name");
            }
            var filters = await ListFiltersAsync(cancellationToken);
            var id = MasterDataReferences.Resolve(filter, filters, Label);
            // Single cannot fail here because id was resolved from this same list.
            var current = filters.Single(entry => entry.Id == id);
            // With no new parent, the current parent is kept, so duplicate checks and sibling
            // lookups use the filter's present level.
            long? parentRef = parent is null
                ? MasterDataReferences.ParentOf(current)
                : MasterDataReferences.ResolveParent(parent, filters, Label);

            // Only checked on a move; e.g. moving filter 5 below itself or below its own child 8
            // is refused before any write.
            if (parent is not null && parentRef is not null
                && (parentRef.Value == id
                    || MasterDataReferences.IsDescendant(parentRef.Value, id, filters)))
            {
                return MasterDataResults.MovedBelowItself("update_filter", Label, id);
            }

            var targetName = name?.Trim() ?? current.Name;
            // Passing id excludes the filter itself, so re-sending its current name is not a
            // duplicate.
            var duplicates = MasterDataReferences.SameLevel(filters, targetName, parentRef, id);
            // A clash only blocks the update when name or parent changes; a criteria-only update
            // passes even if the level already holds a same-named filter.
            if ((name is not null || parent is not null) && duplicates.Length > 0)
            {
                return MasterDataResults.Duplicate("update_filter",
                    $"Auf dieser Ebene gibt es bereits einen Filter '{targetName}'.",
                    duplicates.Select(MasterDataResults.Summary));
            }
            var references = await LoadReferencesAsync(cancellationToken);
            // The stored filter is the base for flag bits, search fields and advanced criteria, so
            // unmentioned bits keep their current values.
            var criteriaChanges = ToChanges(criteria, advanced, references,
                await BackendResponse.AsDictionaryAsync(_client.Filter.GetAsync(id, cancellationToken)));

            if (name is not null)
            {
                criteriaChanges["Name"] = targetName;
            }
            if (parent is not null)
            {
                // A parent argument that resolves to no parent is written as 0.
                criteriaChanges["ParentRef"] = parentRef.GetValueOrDefault();
            }
            if (categories is not null)
            {
                criteriaChanges["CategoryRefs"] = MasterDataCategories.ResolveRequired(categories, references.Categories);
            }
            if (appearance?.IconFrom is not null)
            {
                criteriaChanges["Icon"] = await IconAsync(appearance.IconFrom, filters, cancellationToken);
            }
            var position = appearance?.Position;
            // Passing id stops the filter from being its own position reference; resolving before
            // the lock makes a bad reference fail before any write.
            var positionReference = ResolvePositionReference(position, filters, parentRef, id);

            var targetIndex = 0;
            // The PUT and the move share one lock session; the returned warning is passed through
            // to the result instead of failing the call.
            var unlockWarning = await _filterLock.EditAsync(id, async () =>
            {
                // A position-only update has no criteria changes and skips the PUT entirely.
                if (criteriaChanges.Count > 0)
                {
                    // Read again inside the lock, so the merge builds on the state current at
                    // write time rather than the earlier read.
                    var stored = await BackendResponse.AsDictionaryAsync(
                        _client.Filter.GetAsync(id, cancellationToken));
                    await _client.Filter.PutAsync(
                        BackendResponse.AsApiPayload(
                            MasterDataPayload.Merge(stored, criteriaChanges, ReadOnlyFields)),
                        cancellationToken);
                }
                if (position is not null)
                {
                    targetIndex = await MoveAsync(
                        id, parentRef, position, positionReference, cancellationToken);
                }
            });

            // Re-read after the lock so fields the backend silently ignored show up in notApplied.
            var after = await BackendResponse.AsDictionaryAsync(
                _client.Filter.GetAsync(id, cancellationToken));
            var notApplied = MasterDataPayload.NotApplied(criteriaChanges, after, FieldName);

            if (position is not null)
            {
                if (!await IsPlacedAsync(id, parentRef, targetIndex, cancellationToken))
                {
                    notApplied = [.. notApplied, "position"];
                }
            }
            if (notApplied.Length > 0)
            {
                return MasterDataResults.NotApplied(
                    "update_filter", Label, id, notApplied, unlockWarning);
            }

            var result = new Dictionary<string, object?>(
                await WithPositionAsync(
                    Describe("updated", id, after, references), id, parentRef, cancellationToken))
            {
                // Several backend keys share one tool name (e.g. GroupRefs and LoadGroups both
                // become "groups"), so Distinct removes the repeats; "position" is added when a
                // move was requested.
                ["updated_fields"] = criteriaChanges.Keys
                    .Select(FieldName)
                    .Concat(position is null ? [] : new[] { "position" })
                    .Distinct(System.StringComparer.Ordinal)
                    .ToArray()
            };
            return MasterDataResults.WithUnlockWarning(result, unlockWarning);
        }
        catch (Exception exception)
        {
            return ServiceExecutionRules.ConvertException(
                "update_filter", exception, "Check the filter reference and values, then retry.");
        }
    }

    /// <summary>
    /// Refuses to delete a filter that still has subfilters, deletes under the lock, then confirms
    /// by re-listing.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, object?>> DeleteFilterAsync(
        object filter,
        CancellationToken cancellationToken = default)
    {
        if (ServiceExecutionRules.CheckPolicy(_policy, "delete_filter", false) is { } denied)
        {
            return denied;
        }

        try
        {
            var filters = await ListFiltersAsync(cancellationToken);
            var id = MasterDataReferences.Resolve(filter, filters, Label);
            var current = filters.Single(entry => entry.Id == id);
            var children = MasterDataReferences.ChildrenOf(id, filters);
            if (children.Length > 0)
            {
                return MasterDataResults.HasChildren("delete_filter", Label, current, children,
                    "Delete or move the subfilters first (update_filter with parent), then retry.");
            }

            // The delete runs between the lock and unlock calls of the shared lock.
            await _filterLock.DeleteAsync(id, () => _client.Filter.DeleteAsync(id, cancellationToken));

            // The backend reply alone is not trusted; a filter still present in a fresh list is
            // reported as not deleted.
            var remaining = await ListFiltersAsync(cancellationToken);
            if (remaining.Any(entry => entry.Id == id))
            {
                return MasterDataResults.DeleteNotPerformed("delete_filter", Label, id);
            }

            // Name and path come from the list entry read before deletion, since the filter can no
            // longer be fetched.
            return new Dictionary<string, object?>
            {
                ["ok"] = true,
                ["status"] = "deleted",
                ["type"] = "filter",
                ["id"] = id,
                ["name"] = current.Name,
                ["path"] = current.Path
            };
        }
        catch (Exception exception)
        {
            return ServiceExecutionRules.ConvertException(
                "delete_filter", exception, "Check the filter reference, then retry.");
        }
    }

    /// <summary>
    /// Does not consult the access policy; the parent used for the position is taken from the
    /// stored ParentRef.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, object?>> GetFilterAsync(
        object filter,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var id = MasterDataReferences.Resolve(filter, await ListFiltersAsync(cancellationToken), Label);
            var stored = await BackendResponse.AsDictionaryAsync(_client.Filter.GetAsync(id, cancellationToken));
            var result = Describe(null, id, stored, await LoadReferencesAsync(cancellationToken));
            return await WithPositionAsync(
                result,
                id,
                MasterDataReferences.NormalizeParent(MasterDataPayload.Number(stored, "ParentRef")),
                cancellationToken);
        }
        catch (Exception exception)
        {
            return ServiceExecutionRules.ConvertException(
                "get_filter", exception, "Check the filter reference (see lookup_filter), then retry.");
        }
    }

    /// <summary>
    /// Returns the Icon text of another filter so it can be copied; a blank argument yields an
    /// empty Icon value, and a source filter without an icon throws.
    /// </summary>
    private async Task<string> IconAsync(
        object iconFrom,
        IReadOnlyList<AssignmentDefinition> filters,
        CancellationToken cancellationToken)
    {
        if (iconFrom.ToString()?.Trim().Length == 0)
        {
            return "";
        }
        var sourceId = MasterDataReferences.Resolve(iconFrom, filters, Label);
        var source = await BackendResponse.AsDictionaryAsync(
            _client.Filter.GetAsync(sourceId, cancellationToken));
        return MasterDataPayload.Text(source, "Icon") is { Length: > 0 } icon
            ? icon
            : throw new ArgumentException(
                $"icon: Filter {sourceId} hat kein Symbol, das übernommen werden kann.");
    }

    /// <summary>
    /// Returns null when no reference is given; otherwise the referenced filter must sit under the
    /// same parent and must not be the filter itself, or an ArgumentException is thrown.
    /// </summary>
    private static long? ResolvePositionReference(
        FilterPosition? position, IReadOnlyList<AssignmentDefinition> filters, long? parentRef, long? id = null)
    {
        if (position?.Reference is null)
        {
            return null;
        }
        var referenceId = MasterDataReferences.Resolve(position.Reference, filters, Label);
        var reference = filters.Single(entry => entry.Id == referenceId);
        if (referenceId == id || MasterDataReferences.ParentOf(reference) != parentRef)
        {
            throw new ArgumentException(
                $"position: Filter '{reference.Path ?? reference.Name}' liegt nicht neben diesem Filter (gleicher übergeordneter Filter, nicht der Filter selbst).");
        }
        return referenceId;
    }

    /// <summary>
    /// Computes the target index among the current siblings and only calls SetOrderAsync when
    /// OrderFor returns an order; the index is returned either way so IsPlacedAsync can verify it.
    /// </summary>
    private async Task<int> MoveAsync(
        long id,
        long? parentRef,
        FilterPosition position,
        long? referenceId,
        CancellationToken cancellationToken)
    {
        var siblings = await SiblingsAsync(parentRef, cancellationToken);
        var targetIndex = FilterOrdering.TargetIndex(siblings, id, position, referenceId);
        if (FilterOrdering.OrderFor(siblings, id, targetIndex) is { } order)
        {
            await _client.Filter.SetOrderAsync(id, order, cancellationToken);
        }
        return targetIndex;
    }

    /// <summary>
    /// Adds a "position" entry to the given dictionary in place and returns that same instance.
    /// </summary>
    private async Task<Dictionary<string, object?>> WithPositionAsync(
        Dictionary<string, object?> result, long id, long? parentRef, CancellationToken cancellationToken)
    {
        var siblings = await SiblingsAsync(parentRef, cancellationToken);
        result["position"] = FilterOrdering.Describe(siblings, id);
        return result;
    }

    /// <summary>
    /// True only if the filter now sits at the index MoveAsync computed, judged from a freshly
    /// loaded sibling list.
    /// </summary>
    private async Task<bool> IsPlacedAsync(
        long id, long? parentRef, int targetIndex, CancellationToken cancellationToken)
    {
        var siblings = await SiblingsAsync(parentRef, cancellationToken);
        return FilterOrdering.IndexOf(siblings, id) == targetIndex;
    }

    /// <summary>
    /// Loads the complete list and keeps entries whose normalized ParentRef equals parentRef,
    /// sorted by Order and then by ID; a missing ID or Order reads as 0.
    /// </summary>
    private async Task<IReadOnlyList<FilterSibling>> SiblingsAsync(
        long? parentRef, CancellationToken cancellationToken)
    {
        var response = await BackendResponse.RawAsync(_client.Filter.GetCompleteListAsync(cancellationToken: cancellationToken));
        return MasterDataReferences.ListEntries(response)
            .Select(BackendResponse.AsDictionary)
            .Where(entry => MasterDataReferences.NormalizeParent(
                MasterDataPayload.Number(entry,"ParentRef")) == parentRef)
            .Select(entry => new FilterSibling(
                MasterDataPayload.Number(entry,"ID") ?? 0,
                MasterDataPayload.Number(entry,"Order") ?? 0,
                MasterDataPayload.Text(entry,"Name")))
            .OrderBy(sibling => sibling.Order)
            .ThenBy(sibling => sibling.Id)
            .ToArray();
    }

    /// <summary>
    /// Builds the result dictionary for a stored filter, resolving reference IDs to names and bit
    /// masks to name lists; status is left out when null, as in GetFilterAsync.
    /// </summary>
    private static Dictionary<string, object?> Describe(
        string? status,
        long id,
        IReadOnlyDictionary<string, object?> filter,
        FilterReferences references)
    {
        var result = new Dictionary<string, object?>
        {
            ["ok"] = true
        };
        if (status is not null)
        {
            result["status"] = status;
        }
        result["type"] = "filter";
        result["id"] = id;
        result["name"] = MasterDataPayload.Text(filter,"Name");
        result["path"] = MasterDataPayload.Text(filter,"Path");
        result["parent_ref"] = MasterDataReferences.NormalizeParent(
            MasterDataPayload.Number(filter,"ParentRef"));

        result["categories"] = Named(filter, "CategoryRefs", references.Categories);
        result["groups"] = Named(filter, "GroupRefs", references.Groups);
        result["users"] = Named(filter, "UserRefs", references.Users);
        result["topics"] = Named(filter, "TopicRefs", references.Topics);
        result["colors"] = Named(filter, "ColorRefs", references.Colors);
        result["states"] = Names(filter, "States", AdministrationValueLists.States);
        result["kinds"] = Names(filter, "Kinds", AdministrationValueLists.Kinds);
        result["priorities"] = Names(filter, "Priorities", AdministrationValueLists.Priorities);
        result["flags"] = DescribeFlags(filter);
        result["search"] = DescribeSearch(filter);
        // For each kind whose LoadXs equals LoadReferencesAlways, the kind is lowercased at its
        // first letter and pluralized, e.g. LoadGroups == 2 yields "groups".
        result["replaces_selection"] = ReferenceKinds
            .Where(kind => MasterDataPayload.Number(filter, "Load" + kind + "s") == LoadReferencesAlways)
            .Select(kind => char.ToLowerInvariant(kind[0]) + kind[1..] + "s")
            .ToArray();
        result["counts"] = Names(filter, "Options", Counts);
        result["has_icon"] = MasterDataPayload.Text(filter, "Icon") is { Length: > 0 };
        // Advanced keys are written last, so any that match a key set above overwrite it.
        foreach (var (key, value) in AdvancedFilterMapping.Describe(filter, references.UserFields))
        {
            result[key] = value;
        }
        return result;
    }

    /// <summary>
    /// Pairs each stored ID with its name; an ID missing from the reference list keeps a null name
    /// instead of being dropped.
    /// </summary>
    private static object?[] Named(
        IReadOnlyDictionary<string, object?> filter,
        string key,
        IReadOnlyList<AssignmentDefinition> entries)
    {
        return MasterDataPayload.LongList(filter.GetValueOrDefault(key))
            .Select(id => (object?)new
            {
                id,
                name = entries.FirstOrDefault(entry => entry.Id == id)?.Name
            })
            .ToArray();
    }

    /// <summary>
    /// A missing or non-numeric field is treated as mask 0.
    /// </summary>
    private static string[] Names(
        IReadOnlyDictionary<string, object?> filter,
        string key,
        FlagSet values)
    {
        return values.ToNames(MasterDataPayload.Number(filter, key) ?? 0);
    }

    /// <summary>
    /// Positive bits become true and negative bits false; a name set in both masks ends up false
    /// because negatives are applied second.
    /// </summary>
    private static Dictionary<string, bool> DescribeFlags(
        IReadOnlyDictionary<string, object?> filter)
    {
        var result = new Dictionary<string, bool>(System.StringComparer.Ordinal);
        foreach (var name in Names(filter, "PositiveFlags", AdministrationValueLists.ItemFlags))
        {
            result[name] = true;
        }
        foreach (var name in Names(filter, "NegativeFlags", AdministrationValueLists.ItemFlags))
        {
            result[name] = false;
        }
        return result;
    }

    /// <summary>
    /// Returns null when there is no search text, so the result shows no search at all rather than
    /// an empty one.
    /// </summary>
    private static object? DescribeSearch(IReadOnlyDictionary<string, object?> filter)
    {
        var text = MasterDataPayload.Text(filter, "SearchFor");
        return string.IsNullOrEmpty(text)
            ? null
            : new
            {
                text,
                fields = Names(filter, "SearchFields", AdministrationValueLists.SearchFields)
            };
    }

    /// <summary>
    /// Maps backend field keys to the tool argument names used in not-applied and updated_fields
    /// reports; unknown keys are passed on to the advanced mapping.
    /// </summary>
    private static string FieldName(string key) => key switch
    {
        "Name" => "name",
        "ParentRef" => "parent",
        "CategoryRefs" => "categories",
        "GroupRefs" or "LoadGroups" => "groups",
        "UserRefs" or "LoadUsers" => "users",
        "TopicRefs" or "LoadTopics" => "topics",
        "ColorRefs" or "LoadColors" => "colors",
        "States" => "states",
        "Kinds" => "kinds",
        "Priorities" => "priorities",
        "PositiveFlags" or "NegativeFlags" => "flags",
        "Options" => "counts",
        "Icon" => "icon",
        "SearchFor" or "SearchFields" => "search",
        _ => AdvancedFilterMapping.FieldName(key)
    };

    /// <summary>
    /// Six list requests, made one after another on every call; nothing is cached between
    /// operations.
    /// </summary>
    private async Task<FilterReferences> LoadReferencesAsync(CancellationToken cancellationToken)
    {
        var categories = MasterDataReferences.ToDefinitions(
            await BackendResponse.RawAsync(_client.Category.GetListAsync(cancellationToken: cancellationToken)));
        var groups = MasterDataReferences.ToDefinitions(
            await BackendResponse.RawAsync(_client.Group.GetCompleteListAsync(cancellationToken: cancellationToken)));
        var users = MasterDataReferences.ToUserDefinitions(
            await BackendResponse.RawAsync(_client.User.GetListAsync(cancellationToken: cancellationToken)));
        var topics = MasterDataReferences.ToDefinitions(
            await BackendResponse.RawAsync(_client.Topic.GetListAsync(cancellationToken: cancellationToken)));
        var colors = MasterDataReferences.ToDefinitions(
            await BackendResponse.RawAsync(_client.Color.GetListAsync(cancellationToken: cancellationToken)));
        var userFields = FilterUserFields.From(await BackendResponse.RawAsync(_client.UserField.GetListAsync(cancellationToken)));
        return new FilterReferences(categories, groups, users, topics, colors, userFields);
    }

    /// <summary>
    /// Filter list as reference definitions, used for name and ID resolution, parent and sibling
    /// checks.
    /// </summary>
    private async Task<IReadOnlyList<AssignmentDefinition>> ListFiltersAsync(
        CancellationToken cancellationToken)
    {
        return MasterDataReferences.ToDefinitions(
            await BackendResponse.RawAsync(_client.Filter.GetCompleteListAsync(cancellationToken: cancellationToken)));
    }

    /// <summary>
    /// Reference lists loaded together by LoadReferencesAsync and used to resolve criteria and to
    /// name IDs in Describe.
    /// </summary>
    private sealed record FilterReferences(
        IReadOnlyList<AssignmentDefinition> Categories,
        IReadOnlyList<AssignmentDefinition> Groups,
        IReadOnlyList<AssignmentDefinition> Users,
        IReadOnlyList<AssignmentDefinition> Topics,
        IReadOnlyList<AssignmentDefinition> Colors,
        FilterUserFields UserFields);

    /// <summary>
    /// Only criteria that are not null produce keys; a non-null reference list, even an empty one,
    /// writes both XRefs and LoadXs.
    /// </summary>
    private static Dictionary<string, object?> ToChanges(
        FilterCriteria criteria,
        AdvancedFilterCriteria advanced,
        FilterReferences references,
        IReadOnlyDictionary<string, object?> stored)
    {
        var changes = new Dictionary<string, object?>(System.StringComparer.Ordinal);
        if (criteria.Groups is not null)
        {
            SetReferences(changes, "Group",
                MasterDataReferences.ResolveAll(criteria.Groups, references.Groups, "Gruppe"));
        }
        if (criteria.Users is not null)
        {
            SetReferences(changes, "User",
                MasterDataReferences.ResolveAll(criteria.Users, references.Users, "Benutzer"));
        }
        if (criteria.Topics is not null)
        {
            SetReferences(changes, "Topic",
                MasterDataReferences.ResolveAll(criteria.Topics, references.Topics, "Thema"));
        }
        if (criteria.Colors is not null)
        {
            SetReferences(changes, "Color",
                MasterDataReferences.ResolveAll(criteria.Colors, references.Colors, "Kennzeichnung"));
        }
        if (criteria.States is not null)
        {
            changes["States"] = AdministrationValueLists.States.ToMask(criteria.States);
        }
        if (criteria.Kinds is not null)
        {
            changes["Kinds"] = AdministrationValueLists.Kinds.ToMask(criteria.Kinds);
        }
        if (criteria.Priorities is not null)
        {
            changes["Priorities"] = AdministrationValueLists.Priorities.ToMask(criteria.Priorities);
        }
        if (criteria.Flags is not null)
        {
            SetFlags(changes, criteria.Flags, stored);
        }
        if (criteria.Search is not null)
        {
            SetSearch(changes, criteria.Search, stored);
        }
        foreach (var (key, value) in AdvancedFilterMapping.ToChanges(advanced, references.UserFields, stored))
        {
            changes[key] = value;
        }
        return changes;
    }

    /// <summary>
    /// Setting a reference list always sets its LoadXs field to LoadReferencesAlways as well.
    /// </summary>
    private static void SetReferences(
        Dictionary<string, object?> changes, string kind, long[] references)
    {
        changes[kind + "Refs"] = references;
        changes["Load" + kind + "s"] = LoadReferencesAlways;
    }

    /// <summary>
    /// Fills every LoadXs field and Options that ToChanges did not already set.
    /// </summary>
    private static void AddCreateDefaults(Dictionary<string, object?> payload)
    {
        foreach (var kind in ReferenceKinds)
        {
            payload.TryAdd("Load" + kind + "s", LoadReferencesAlways);
        }
        payload.TryAdd("Options", CountTotalAndUnread);
    }

    /// <summary>
    /// Starts from the stored masks; true sets the bit in positive and clears it in negative, false
    /// does the reverse, and null clears both, e.g. stored positive 0, negative 4, flag bit 4 =
    /// true gives positive 4, negative 0.
    /// </summary>
    private static void SetFlags(
        Dictionary<string, object?> changes, IReadOnlyDictionary<string, bool?> flags, IReadOnlyDictionary<string, object?> stored)
    {
        var positive = MasterDataPayload.Number(stored,"PositiveFlags") ?? 0;
        var negative = MasterDataPayload.Number(stored,"NegativeFlags") ?? 0;
        foreach (var (name, value) in flags)
        {
            var bit = AdministrationValueLists.FilterFlags.ToValue(name);
            positive = value ?? false ? positive | bit : positive & ~bit;
            negative = value == false ? negative | bit : negative & ~bit;
        }
        changes["PositiveFlags"] = positive;
        changes["NegativeFlags"] = negative;
    }

    /// <summary>
    /// A blank text clears both SearchFor and SearchFields; otherwise the text is stored as given,
    /// untrimmed.
    /// </summary>
    private static void SetSearch(
        Dictionary<string, object?> changes,
        FilterSearch search,
        IReadOnlyDictionary<string, object?> stored)
    {
        if (search.Text.Trim().Length == 0)
        {
            changes["SearchFor"] = string.Empty;
            changes["SearchFields"] = 0L;
            return;
        }
        // Needed only when no fields are given, to keep the existing field choice.
        var storedFields = MasterDataPayload.Number(stored,"SearchFields") ?? 0;
        changes["SearchFor"] = search.Text;
        // Given fields replace the mask; with none given, stored fields are kept unless the stored
        // value is 0, in which case the default search fields are used.
        changes["SearchFields"] =
            search.Fields is null ? storedFields == 0 ? AdministrationValueLists.SearchFields.ToMask(AdministrationValueLists.DefaultSearchFields) : storedFields : AdministrationValueLists.SearchFields.ToMask(search.Fields);
    }
}
