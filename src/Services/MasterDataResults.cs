/*
 * Builds the payloads that master-data tools return: short entry summaries, status results for
 * duplicates and missing categories, and error payloads for rejected, unapplied, incomplete or
 * blocked changes. Each error builder starts from ErrorPayloads.General and then sets its own
 * error code plus extra keys. This gives callers one common error shape with tool-specific detail.
 */
using Greyhound.Mcp.Server;

namespace Greyhound.Mcp.Services;

public static class MasterDataResults
{
    /// <summary>
    /// Reduced view of an entry with only id, name and path; HasChildren uses it to list child
    /// entries.
    /// </summary>
    public static object Summary(AssignmentDefinition entry)
        => new
        {
            id = entry.Id,
            name = entry.Name,
            path = entry.Path
        };

    /// <summary>
    /// Status result with no error key, unlike Duplicate below; the existing entries are copied to
    /// an array when the payload is built.
    /// </summary>
    public static Dictionary<string, object?> DuplicateFound(string type, IEnumerable<object?> existing)
        => new()
        {
            ["status"] = "duplicate",
            ["type"] = type,
            ["existing"] = existing.ToArray()
        };

    /// <summary>
    /// Lists each available category by id and name only; an empty list yields an empty array.
    /// </summary>
    public static Dictionary<string, object?> NeedCategories(string type, IReadOnlyList<AssignmentDefinition> categories)
        => new()
        {
            ["status"] = "need_categories",
            ["type"] = type,
            ["available_categories"] = categories.Select(category => new
            {
                id = category.Id,
                name = category.Name
            }).ToArray()
        };

    // Duplikat-Ablehnung in der `error`-Sprache der übrigen mutierenden Tools,
    // mit den bestehenden Vorkommen zur Auflösung (umbenennen oder das vorhandene ändern).
    public static Dictionary<string, object?> Duplicate(string tool, string message, IEnumerable<object?> existing)
    {
        var payload = ErrorPayloads.General(tool, message, "Choose a different name, or update/delete the existing entry instead.");
        // The error key is set after General returns, so duplicate is its final value even if
        // General wrote one.
        payload["error"] = "duplicate";
        payload["existing"] = existing.ToArray();
        return payload;
    }

    // Aktualisieren-Aufruf ohne zu änderndes Feld.
    public static Dictionary<string, object?> NothingToChange(string tool, string fields)
        => ErrorPayloads.General(
            tool,
            $"Nothing to change: provide {fields}.",
            "Set at least one field to change and retry.");

    public static Dictionary<string, object?> NotApplied(string tool, string label, long id, string[] fields, string? unlockError)
    {
        // Fields are joined with a comma and a space, so name and path become 'name, path' in the
        // message; the same array is also returned under fields_not_applied.
        var payload = ErrorPayloads.General(tool, $"{label} {id}: GREYHOUND hat den Aufruf angenommen, die Änderung an {string.Join(", ", fields)} ist beim Nachlesen aber nicht vorhanden.", "Tell the user the change was not applied; check the entry in GREYHOUND and permissions for master data.");
        payload["error"] = "update_not_applied";
        payload["id"] = id;
        payload["fields_not_applied"] = fields;
        // The unlock warning key is added only when an unlock error was reported, the same rule as
        // WithUnlockWarning.
        if (unlockError is not null)
            payload["unlock_warning"] = unlockError;
        return payload;
    }

    /// <summary>
    /// Reports a create that succeeded but lost fields on readback; unlike NotApplied, it carries
    /// no unlock warning.
    /// </summary>
    public static Dictionary<string, object?> CreatedIncomplete(string tool, string label, long id, string[] fields)
    {
        var payload = ErrorPayloads.General(tool, $"{label} {id} wurde angelegt, aber {string.Join(", ", fields)} ist beim Nachlesen nicht gespeichert.", "Tell the user the entry exists without these values; fix them with the matching update tool or delete the entry.");
        payload["error"] = "create_incomplete";
        payload["id"] = id;
        payload["fields_not_applied"] = fields;
        return payload;
    }

    /// <summary>
    /// Reports a delete the server accepted while the entry still exists; only the id is attached.
    /// </summary>
    public static Dictionary<string, object?> DeleteNotPerformed(string tool, string label, long id)
    {
        var payload = ErrorPayloads.General(tool, $"{label} {id} wurde nicht gelöscht: GREYHOUND hat den Aufruf angenommen, der Eintrag existiert aber weiterhin.", "Tell the user the entry still exists; check permissions for master data or whether it is still in use.");
        payload["error"] = "delete_not_performed";
        payload["id"] = id;
        return payload;
    }

    public static Dictionary<string, object?> HasChildren(string tool, string label, AssignmentDefinition entry, IReadOnlyList<AssignmentDefinition> children, string nextStepHint)
    {
        // Path is preferred for the label, and Name is used when Path is null. children.Count goes
        // into the message, so three children give 'hat 3 untergeordnete Einträge'.
        var payload = ErrorPayloads.General(tool, $"{label} '{entry.Path ?? entry.Name}' hat {children.Count} untergeordnete Einträge und wird nicht gelöscht.", nextStepHint);
        payload["error"] = "has_children";
        payload["children"] = children.Select(Summary).ToArray();
        return payload;
    }

    // Zyklus in der Themenbaum-Umhängung: ein Eintrag kann nicht unter sich selbst oder
    // einen seiner Untereinträge gehängt werden.
    public static Dictionary<string, object?> MovedBelowItself(string tool, string label, long id)
        => ErrorPayloads.General(
            tool,
            $"{label} {id} kann nicht unter sich selbst oder einen seiner Untereinträge verschoben werden.",
            "Choose a parent outside of this entry's subtree, or 'none' for the top level.");

    /// <summary>
    /// Mutates and returns the same dictionary instance; a null unlockError leaves it unchanged.
    /// </summary>
    public static Dictionary<string, object?> WithUnlockWarning(Dictionary<string, object?> result, string? unlockError)
    {
        if (unlockError is not null)
            result["unlock_warning"] = unlockError;
        return result;
    }
}
