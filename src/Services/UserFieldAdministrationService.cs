/*
 * Turns requested custom-field edits into backend property dictionaries and runs create, update
 * and delete against the user-field client. Each operation first checks the access policy, and any
 * exception is turned into an error result dictionary instead of being thrown.
 * UserFieldProperties.ToChanges maps the optional inputs to backend keys and reconciles visibility
 * with condition. Create and update compare what was sent with a fresh read of the field to report
 * properties the backend ignored. Update also merges its changes into a record read inside the
 * field lock. Each write path reloads the catalog loader's user fields afterwards.
 */
using Greyhound.Mcp.Client;
using Greyhound.Mcp.GreyhoundLib.UserFields;
using Greyhound.Mcp.Server;

namespace Greyhound.Mcp.Services;

/// <summary>Requested custom-field property changes.</summary>
public sealed record UserFieldProperties(
    string? DataType = null,
    string? Description = null,
    IReadOnlyList<string>? Kinds = null,
    string? Visible = null,
    string? Condition = null,
    IReadOnlyList<string>? Values = null,
    UserFieldRecognition? Recognition = null,
    bool? ReadOnly = null,
    bool? Highlight = null)
{
    /// <summary>Joins multi-value custom fields without ambiguity against normal text.</summary>
    public const string ListValueSeparator = "\r\n";

    /// <summary>
    /// Numeric Visible codes written to the backend: 1 means plainly visible, 2 means visible only
    /// under the Condition.
    /// </summary>
    private const long VisibleYes = 1;
    private const long VisibleConditional = 2;

    /// <summary>True when no change has been requested.</summary>
    public bool IsEmpty => DataType is null && Description is null && Kinds is null && Visible is null
        && Condition is null && Values is null && Recognition is null && ReadOnly is null && Highlight is null;

    /// <summary>Converts RPC changes without dropping an existing condition during ordinary edits.</summary>
    public Dictionary<string, object?> ToChanges()
    {
        // Only non-null properties become keys. The service treats the key set as the list of
        // requested changes, both for protection checks and for verifying the stored result.
        var changes = new Dictionary<string, object?>(StringComparer.Ordinal);
        if (DataType is not null) changes["DataType"] = AdministrationValueLists.DataTypes.ToValue(DataType);
        if (Description is not null) changes["Description"] = Description;
        // The list of kind names is folded into one bitmask value.
        if (Kinds is not null) changes["Kinds"] = AdministrationValueLists.UserFieldKinds.ToMask(Kinds);
        AddVisibility(changes);
        // Joined with CRLF here; ListValues splits on the same separator when reading back.
        if (Values is not null) changes["Validation"] = string.Join(ListValueSeparator, Values);
        // A null Recognition adds none of the three keys, and each sub-property is added only when
        // it is set.
        if (Recognition?.Regex is not null) changes["Regex"] = Recognition.Regex;
        if (Recognition?.Match is not null) changes["Match"] = Recognition.Match;
        if (Recognition?.RemoveChars is not null) changes["RemoveChars"] = Recognition.RemoveChars;
        if (ReadOnly is not null) changes["ReadOnly"] = ReadOnly.Value;
        if (Highlight is not null) changes["Highlight"] = Highlight.Value;
        return changes;
    }

    /// <summary>
    /// Cases: no Condition forwards only an explicit Visible. A blank Condition clears it and keeps
    /// an explicit Visible, or defaults to yes. A real Condition forces Visible to 2.
    /// </summary>
    private void AddVisibility(Dictionary<string, object?> changes)
    {
        var visible = Visible is null ? (long?)null : AdministrationValueLists.Visibility.ToValue(Visible);
        if (Condition is null)
        {
            if (visible is not null)
                changes["Visible"] = visible.Value;
            return;
        }
        // A whitespace-only condition counts as a request to remove it. For example, Condition "
        // " with no Visible gives Condition "" and Visible 1.
        if (Condition.Trim().Length == 0)
        {
            changes["Condition"] = string.Empty;
            changes["Visible"] = visible ?? VisibleYes;
            return;
        }
        // Visible "no" together with a condition text throws. Visible "yes" is accepted but still
        // stored as conditional (2). Both service methods call ToChanges inside their try, so the
        // exception becomes an error result.
        if (visible is not null && visible.Value != VisibleYes)
            throw new ArgumentException("visible='no' und condition widersprechen sich: Mit condition ist das Feld nur unter dieser Bedingung sichtbar.");
        changes["Condition"] = Condition;
        changes["Visible"] = VisibleConditional;
    }
}

/// <summary>Creates custom fields and preserves undocumented RPC properties during updates.</summary>
public sealed class UserFieldAdministrationService
{
    private const string Label = "Benutzerdefiniertes Feld";
    /// <summary>
    /// Default Match used on create when the caller gave no recognition match.
    /// </summary>
    private const string WholeMatch = "$0";
    private const long VisibleByDefault = 1;
    /// <summary>
    /// Names handed to MasterDataPayload.Merge together with the current record and the requested
    /// changes.
    /// </summary>
    private static readonly string[] ReadOnlyFields = ["Created", "Modified"];

    private readonly IUserFieldAdministrationClient _client;
    private readonly StartupCatalogLoader _catalogLoader;
    private readonly ToolAccessPolicy _policy;
    private readonly MasterDataLock _userFieldLock;

    /// <summary>Initializes the custom-field service.</summary>
    public UserFieldAdministrationService(IUserFieldAdministrationClient client, StartupCatalogLoader catalogLoader, ToolAccessPolicy policy)
    {
        _client = client;
        _catalogLoader = catalogLoader;
        _policy = policy;
        // The lock wraps the client's lock and unlock calls; EditAsync hands back an unlock error,
        // which the update reports as a warning.
        _userFieldLock = new MasterDataLock(
            (id, token) => _client.UserField.LockAsync(id, token),
            (id, token) => _client.UserField.UnlockAsync(id, token));
    }

    /// <summary>Creates a custom field.</summary>
    public async Task<IReadOnlyDictionary<string, object?>> CreateUserFieldAsync(
        string name, UserFieldProperties properties, bool createAnyway, CancellationToken cancellationToken = default)
    {
        // A policy denial returns before any backend call is made.
        if (ServiceExecutionRules.CheckPolicy(_policy, "create_userfield") is { } denied)
            return denied;
        try
        {
            ServiceExecutionRules.RequireNonEmpty(name, "name");
            ServiceExecutionRules.RequireNonEmpty(properties.DataType, "data_type");
            // Building the payload before listing makes a contradictory visible and condition fail
            // before any backend request.
            var payload = properties.ToChanges();
            var fields = await ListUserFieldsAsync(cancellationToken);
            var duplicates = MasterDataReferences.SameLevel(fields, name);
            // Fields with the same name at the same level block creation unless createAnyway is
            // set.
            if (duplicates.Length > 0 && !createAnyway)
                return MasterDataResults.DuplicateFound("userfield", duplicates.Select(MasterDataResults.Summary));
            payload["Name"] = name.Trim();
            // TryAdd keeps caller-supplied values; with no recognition and no visible, the payload
            // gains Match "$0" and Visible 1.
            payload.TryAdd("Match", WholeMatch);
            payload.TryAdd("Visible", VisibleByDefault);
            var created = await BackendResponse.AsDictionaryAsync<long?>(
                _client.UserField.NewAsync(BackendResponse.AsApiPayload(payload), cancellationToken));
            // The ID comes from the create response. If it is absent, the list taken before
            // creation is compared with a fresh list to find the new name. If both fail, the
            // method throws.
            long id = MasterDataPayload.Id(created) ?? MasterDataReferences.FindCreated(
                fields, await ListUserFieldsAsync(cancellationToken), name)
                ?? throw new InvalidOperationException("GREYHOUND accepted the custom field creation but returned no ID and the new field could not be found in the refreshed list.");
            var field = await BackendResponse.AsDictionaryAsync<RpcUserField>(
                _client.UserField.GetAsync(id, cancellationToken));
            await _catalogLoader.LoadUserFieldsAsync(cancellationToken);
            // Compares the sent payload with the stored field and names any ignored properties
            // with FieldName, so the result reports a partial creation.
            var ignored = MasterDataPayload.NotAppliedOnCreate(payload, field, FieldName);
            return ignored.Length is 0
                ? Describe("created", id, field)
                : MasterDataResults.CreatedIncomplete("create_userfield", Label, id, ignored);
        }
        catch (Exception exception)
        {
            return ServiceExecutionRules.ConvertException("create_userfield", exception,
                "Check the custom field values, then retry.");
        }
    }

    /// <summary>Updates custom-field properties through the backend's generic property path.</summary>
    public async Task<IReadOnlyDictionary<string, object?>> UpdateUserFieldAsync(
        object userField, string? name, UserFieldProperties properties, CancellationToken cancellationToken = default)
    {
        if (ServiceExecutionRules.CheckPolicy(_policy, "update_userfield") is { } denied)
            return denied;
        // An update with neither a name nor properties returns before touching the backend.
        if (name is null && properties.IsEmpty)
            return MasterDataResults.NothingToChange("update_userfield",
                "name, data_type, description, kinds, visible, condition, values, recognition, read_only or highlight");
        try
        {
            if (name is not null) ServiceExecutionRules.RequireNonEmpty(name, "name");
            var fields = await ListUserFieldsAsync(cancellationToken);
            // Resolves the caller's reference, whatever its form, against the current list.
            var id = MasterDataReferences.Resolve(userField, fields, Label);
            var changes = properties.ToChanges();
            if (name is not null) changes["Name"] = name.Trim();
            var stored = await BackendResponse.AsDictionaryAsync<RpcUserField>(
                _client.UserField.GetAsync(id, cancellationToken));
            // Must run before the protection check, so a DataType change that
            // KeepStoredIntegerType drops as a no-op is not reported as protected.
            KeepStoredIntegerType(changes, stored);
            var protectedFields = ProtectedChanges(changes.Keys, stored);
            if (protectedFields.Length > 0)
                return FieldProtected("update_userfield", id, protectedFields);
            // The field's own ID is excluded, so renaming a field to its current name is not a
            // duplicate.
            var sameName = name is null ? [] : MasterDataReferences.SameLevel(fields, name, excludedId: id);
            if (sameName.Length > 0)
                return MasterDataResults.Duplicate("update_userfield",
                    $"Es gibt bereits ein benutzerdefiniertes Feld '{name!.Trim()}'.", sameName.Select(MasterDataResults.Summary));

            // The record is read again inside the lock, so the merge applies to the latest stored
            // state rather than the earlier stored snapshot.
            var unlockError = await _userFieldLock.EditAsync(id, async () =>
            {
                var current = await BackendResponse.AsDictionaryAsync<RpcUserField>(
                    _client.UserField.GetAsync(id, cancellationToken));
                await _client.UserField.PutAsync(
                    BackendResponse.AsApiPayload(MasterDataPayload.Merge(current, changes, ReadOnlyFields)), cancellationToken);
            });
            // Read after the edit to check which changes actually took effect.
            var after = await BackendResponse.AsDictionaryAsync<RpcUserField>(
                _client.UserField.GetAsync(id, cancellationToken));
            await _catalogLoader.LoadUserFieldsAsync(cancellationToken);
            var notApplied = MasterDataPayload.NotApplied(changes, after, FieldName);
            if (notApplied.Length > 0)
                return MasterDataResults.NotApplied("update_userfield", Label, id, notApplied, unlockError);
            var result = Describe("updated", id, after);
            // Backend keys are reported under their service names, for example Validation becomes
            // values.
            result["updated_fields"] = changes.Keys.Select(FieldName).Distinct(StringComparer.Ordinal).ToArray();
            return MasterDataResults.WithUnlockWarning(result, unlockError);
        }
        catch (Exception exception)
        {
            return ServiceExecutionRules.ConvertException("update_userfield", exception,
                "Check the custom field reference and values, then retry.");
        }
    }

    /// <summary>Deletes a custom field unless the protection bits forbid it.</summary>
    public async Task<IReadOnlyDictionary<string, object?>> DeleteUserFieldAsync(object userField, CancellationToken cancellationToken = default)
    {
        if (ServiceExecutionRules.CheckPolicy(_policy, "delete_userfield") is { } denied)
            return denied;
        try
        {
            var fields = await ListUserFieldsAsync(cancellationToken);
            var id = MasterDataReferences.Resolve(userField, fields, Label);
            // Single throws unless the resolved ID appears exactly once in the list; the exception
            // becomes an error result.
            var current = fields.Single(entry => entry.Id == id);
            var field = await BackendResponse.AsDictionaryAsync<RpcUserField>(
                _client.UserField.GetAsync(id, cancellationToken));
            // Deletion is refused when the field's Protects bits include "delete".
            if (IsProtected(field, "delete"))
                return FieldProtected("delete_userfield", id, ["delete"]);
            await _userFieldLock.DeleteAsync(id, () => _client.UserField.DeleteAsync(id, cancellationToken));
            var remaining = await ListUserFieldsAsync(cancellationToken);
            await _catalogLoader.LoadUserFieldsAsync(cancellationToken);
            // Deletion is checked by listing again; if the ID is still present, a not-performed
            // result is returned.
            if (remaining.Any(entry => entry.Id == id))
                return MasterDataResults.DeleteNotPerformed("delete_userfield", Label, id);
            return new Dictionary<string, object?>
            {
                ["ok"] = true,
                ["status"] = "deleted",
                ["type"] = "userfield",
                ["id"] = id,
                ["name"] = current.Name
            };
        }
        catch (Exception exception)
        {
            return ServiceExecutionRules.ConvertException("delete_userfield", exception,
                "Check the custom field reference, then retry.");
        }
    }

    // A requested integer type against a stored integer storage type is not
    // treated as a change.
    private static void KeepStoredIntegerType(Dictionary<string, object?> changes, IReadOnlyDictionary<string, object?>? stored)
    {
        var requested = changes.GetValueOrDefault("DataType");
        if (requested is long requestedType && requestedType == AdministrationValueLists.IntegerDataType && MasterDataPayload.Number(stored, "DataType") == AdministrationValueLists.LegacyIntegerDataType)
            changes.Remove("DataType");
    }

    /// <summary>
    /// Each changed key is mapped to its protection name and checked against the stored bits, for
    /// example Condition is checked as "visible". Hits are reported under their service names.
    /// </summary>
    private static string[] ProtectedChanges(IEnumerable<string> changedKeys, IReadOnlyDictionary<string, object?>? stored) =>
        changedKeys.Where(key => IsProtected(stored, ProtectionName(key))).Select(FieldName).ToArray();

    /// <summary>
    /// A missing Protects value counts as 0, which yields no protection names, so nothing is
    /// protected.
    /// </summary>
    private static bool IsProtected(IReadOnlyDictionary<string, object?>? stored, string protection) =>
        AdministrationValueLists.UserFieldProtections.ToNames(MasterDataPayload.Number(stored, "Protects") ?? 0)
            .Contains(protection, StringComparer.Ordinal);

    /// <summary>Maps service keys to the RPC's protection enum names.</summary>
    private static string ProtectionName(string key) => key == "Condition" ? "visible" : char.ToLowerInvariant(key[0]) + key[1..];

    /// <summary>
    /// Builds the general error payload and adds the error code "field_protected", the ID and the
    /// list of refused properties.
    /// </summary>
    private static Dictionary<string, object?> FieldProtected(string tool, long id, string[] protectedFields)
    {
        var result = ErrorPayloads.General(tool, $"{Label} {id} ist ein geschütztes Systemfeld; {string.Join(", ", protectedFields)} darf nicht geändert werden.",
            "Tell the user these properties are protected by GREYHOUND; change only unprotected properties.");
        result["error"] = "field_protected";
        result["id"] = id;
        result["protected_fields"] = protectedFields;
        return result;
    }

    /// <summary>
    /// Missing numbers default to 0 before name mapping, and missing texts in condition and
    /// recognition default to empty strings.
    /// </summary>
    private static Dictionary<string, object?> Describe(string status, long id, IReadOnlyDictionary<string, object?>? field) => new()
    {
        ["ok"] = true,
        ["status"] = status,
        ["type"] = "userfield",
        ["id"] = id,
        ["name"] = MasterDataPayload.Text(field, "Name"),
        ["description"] = MasterDataPayload.Text(field, "Description"),
        ["data_type"] = AdministrationValueLists.DataTypeName(MasterDataPayload.Number(field, "DataType") ?? 0),
        ["kinds"] = AdministrationValueLists.UserFieldKinds.ToNames(MasterDataPayload.Number(field, "Kinds") ?? 0),
        ["visible"] = AdministrationValueLists.VisibilityName(MasterDataPayload.Number(field, "Visible") ?? 0),
        ["condition"] = MasterDataPayload.Text(field, "Condition") ?? string.Empty,
        ["values"] = ListValues(field),
        ["recognition"] = new
        {
            regex = MasterDataPayload.Text(field, "Regex") ?? string.Empty,
            match = MasterDataPayload.Text(field, "Match") ?? string.Empty,
            remove_chars = MasterDataPayload.Text(field, "RemoveChars") ?? string.Empty
        },
        ["read_only"] = MasterDataPayload.Flag(field, "ReadOnly") ?? false,
        ["highlight"] = MasterDataPayload.Flag(field, "Highlight") ?? false
    };

    private static string[] ListValues(IReadOnlyDictionary<string, object?>? field)
    {
        var value = MasterDataPayload.Text(field, "Validation");
        // An empty or missing Validation gives an empty array rather than one empty entry.
        return value is null || value.Length is 0 ? [] : value.Split(UserFieldProperties.ListValueSeparator);
    }

    /// <summary>
    /// Keys without an explicit mapping just lower their first letter, for example Description
    /// becomes description and Highlight becomes highlight.
    /// </summary>
    private static string FieldName(string key) => key switch
    {
        "DataType" => "data_type",
        "Validation" => "values",
        "Regex" => "recognition.regex",
        "Match" => "recognition.match",
        "RemoveChars" => "recognition.remove_chars",
        "ReadOnly" => "read_only",
        _ => char.ToLowerInvariant(key[0]) + key[1..]
    };

    /// <summary>
    /// Raw list response from the client, converted to definitions used for resolving references,
    /// finding duplicates and finding a newly created field.
    /// </summary>
    private async Task<IReadOnlyList<AssignmentDefinition>> ListUserFieldsAsync(CancellationToken cancellationToken)
    {
        return MasterDataReferences.ToDefinitions(await BackendResponse.RawAsync(
            _client.UserField.GetListAsync(cancellationToken)));
    }
}
