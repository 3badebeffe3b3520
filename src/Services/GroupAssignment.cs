/*
 * Converts group assignments between tool input and the backend's list of GroupRef and
 * DefaultKinds entries. ToBackend resolves each group reference and turns default_for names into a
 * kinds bit mask, and RequireDefaultsWithinKinds rejects default kinds outside the enabled mask.
 * KeepSystemDefault carries stored system default entries into a new list, and Describe renders a
 * stored list with readable names. Stored data is read only when it is a JSON array; anything else
 * counts as empty.
 */
using System.Text.Json;

namespace Greyhound.Mcp.Services
{
    /// <summary>
    /// DefaultFor can still arrive null; the helpers below treat that as an empty list.
    /// </summary>
    public sealed record GroupAssignment(object Group, IReadOnlyList<string> DefaultFor);

    public static class GroupAssignments
    {
        /// <summary>
        /// A GroupRef of 0 marks the system default entry, which Describe names with
        /// SystemDefaultName instead of looking it up in the group list.
        /// </summary>
        const long SystemDefault = 0L;
        const string SystemDefaultName = "Systemstandard";

        /// <summary>
        /// Each assignment yields one backend entry in input order; an empty input gives an empty
        /// array.
        /// </summary>
        public static Dictionary<string, object?>[] ToBackend(IReadOnlyList<GroupAssignment> assignments, IReadOnlyList<AssignmentDefinition> groups)
            => assignments.Select(assignment => new Dictionary<string, object?>(StringComparer.Ordinal)
            {
                ["GroupRef"] = MasterDataReferences.Resolve(assignment.Group, groups, "Gruppe"),
                ["DefaultKinds"] = AdministrationValueLists.Kinds.For("default_for").ToMask(assignment.DefaultFor ?? [])
            }).ToArray();

        // GREYHOUND would drop default entries whose kind is not among the enabled kinds;
        // the error names those kinds instead of losing them silently.
        public static void RequireDefaultsWithinKinds(IReadOnlyList<GroupAssignment> assignments, long kinds)
        {
            var defaultKinds = AdministrationValueLists.Kinds.For("default_for");
            // Example: with kinds 3 (bits 1 and 2), a default kind whose value is 4 gives 4 & 3 ==
            // 0 and is stranded. Repeated names count once, compared case-insensitively.
            var stranded = assignments
                .SelectMany(assignment => assignment.DefaultFor ?? [])
                .Where(kind => (defaultKinds.ToValue(kind) & kinds) == 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
            if (stranded.Length > 0)
                throw new ArgumentException(
                    $"default_for enthält {string.Join(", ", stranded)}, kinds aber nicht "
                    + $"({string.Join(", ", AdministrationValueLists.Kinds.ToNames(kinds))}); "
                    + "GREYHOUND würde diese Standard-Zuordnung verwerfen. "
                    + "kinds um diese Arten ergänzen oder default_for anpassen.");
        }

        // The system default entries of the stored record are carried over into the new assignment list.
        public static Dictionary<string, object?>[] KeepSystemDefault(Dictionary<string, object?>[] assignments, object? stored)
        {
            List<Dictionary<string, object?>> kept = [.. assignments];
            // The given assignments come first, then the system default entries; an entry without
            // GroupRef also counts as 0, and each copy keeps only GroupRef and DefaultKinds, with
            // a missing mask becoming 0.
            kept.AddRange(Entries(stored)
                .Where(entry => (MasterDataPayload.Number(entry, "GroupRef") ?? 0) == SystemDefault)
                .Select(entry => new Dictionary<string, object?>(StringComparer.Ordinal)
                {
                    ["GroupRef"] = SystemDefault,
                    ["DefaultKinds"] = MasterDataPayload.Number(entry, "DefaultKinds") ?? 0
                }));
            return [.. kept];
        }

        public static object?[] Describe(object? stored, IReadOnlyList<AssignmentDefinition> groups)
            => Entries(stored)
                .OrderBy(entry => MasterDataPayload.Number(entry, "GroupRef") ?? 0)
                .Select(entry =>
                {
                    // A GroupRef not found in the group list yields a null group_name.
                    var id = MasterDataPayload.Number(entry, "GroupRef") ?? 0;
                    return new
                    {
                        group_ref = id,
                        group_name = id == SystemDefault ? SystemDefaultName : groups.FirstOrDefault(group => group.Id == id)?.Name,
                        default_for = AdministrationValueLists.Kinds.ToNames(MasterDataPayload.Number(entry, "DefaultKinds") ?? 0)
                    };
                })
                .ToArray<object?>();

        private static IEnumerable<IReadOnlyDictionary<string, object?>> Entries(object? stored)
            => stored is JsonElement element && element.ValueKind == JsonValueKind.Array
                ? element.EnumerateArray().Select(BackendResponse.AsDictionary)
                : [];
    }
}
