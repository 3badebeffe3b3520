/*
 * Converts advanced filter criteria into a dictionary of backend changes, and turns a stored
 * backend filter back into a caller-facing description. The criteria are date and remind periods,
 * a size range and user-field conditions. ToChanges writes keys only for criteria that are given.
 * Describe reads MinAge/MaxAge, StartField/EndField, MinRemind/MaxRemind, MinSize/MaxSize and
 * UserFields back. Days are negated between the caller and wire forms, 0 on the wire means unset,
 * and Now stands in for the present day. FieldName maps a wire key back to the caller parameter it
 * came from.
 */
using System.Globalization;
using System.Text.Json;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Turns the advanced filter into the wire shape and back. Conversion:
/// caller-side days are relative to now (negative = past); the wire form
/// wants days before now, with 0 meaning unset and a tiny value meaning now.
/// </summary>
public static class AdvancedFilterMapping
{
    /// <summary>
    /// Caller day 0 cannot be sent as 0, because 0 means unset, so it goes out as this value.
    /// FromDaysBeforeNow maps any magnitude up to it back to 0.
    /// </summary>
    private const double Now = 0.001;
    /// <summary>
    /// Date-field value that StoredFieldInUse returns for a bound that is not in use.
    /// </summary>
    private const long StartDateField = 0;

    /// <summary>
    /// stored is read only to fill StartField/EndField when a date bound is given without a field.
    /// An ArgumentException from AddPeriod propagates if a period's from lies after its to.
    /// </summary>
    public static Dictionary<string, object> ToChanges(AdvancedFilterCriteria criteria, FilterUserFields userFields, IReadOnlyDictionary<string, object> stored)
    {
        Dictionary<string, object> changes = new(StringComparer.Ordinal);
        if (criteria.Date != null)
            AddDate(changes, criteria.Date, stored);
        if (criteria.Remind != null)
            AddPeriod(changes, "remind", "MinRemind", "MaxRemind", criteria.Remind);
        // The size in KB is cast to long, which truncates toward zero, so 12.7 is sent as 12.
        AddRange(changes, "Size", criteria.SizeKb, value => (long)value);
        if (criteria.UserFieldConditions != null)
            changes["UserFields"] = ToBackend(criteria.UserFieldConditions, userFields);
        return changes;
    }

    /// <summary>
    /// Each entry is null when the stored filter leaves it unset, except userfield_conditions,
    /// which falls back to an empty array.
    /// </summary>
    public static Dictionary<string, object> Describe(IReadOnlyDictionary<string, object> filter, FilterUserFields userFields) => new()
    {
        ["date"] = DescribeDate(filter),
        ["remind"] = DescribePeriod(filter, "MinRemind", "MaxRemind"),
        ["size_kb"] = DescribeRange(MasterDataPayload.Number(filter, "MinSize"), MasterDataPayload.Number(filter, "MaxSize")),
        ["userfield_conditions"] = DescribeConditions(filter.GetValueOrDefault("UserFields"), userFields)
    };

    /// <summary>
    /// Reverse of the keys ToChanges writes, used to name the caller parameter behind a wire key;
    /// unknown keys are returned unchanged.
    /// </summary>
    public static string FieldName(string key) => key switch
    {
        "MinAge" or "MaxAge" or "StartField" or "EndField" => "date",
        "MinRemind" or "MaxRemind" => "remind",
        "MinSize" or "MaxSize" => "size_kb",
        "UserFields" => "userfield_conditions",
        _ => key
    };

    private static void AddDate(Dictionary<string, object> changes, FilterPeriod period, IReadOnlyDictionary<string, object> stored)
    {
        AddPeriod(changes, "date", "MinAge", "MaxAge", period);
        // An explicit field is applied to both bounds.
        long? start = period.Field is { } field
            ? AdministrationValueLists.DateFields.For("date.field").ToValue(field)
            : null;
        // Without a field, StartField follows the stored MinAge: stored MinAge 0 or missing sends
        // 0, while stored MinAge 5 keeps the stored StartField.
        if (period.From != null || start != null)
            changes["StartField"] = start ?? StoredFieldInUse(stored, "MinAge", "StartField");
        // Same rule for the upper bound, checked against the stored MaxAge and EndField.
        if (period.To != null || start != null)
            changes["EndField"] = start ?? StoredFieldInUse(stored, "MaxAge", "EndField");
    }

    /// <summary>
    /// Keeps the stored date field if the bound is used. Unused bounds
    /// are sent as 0 so a previously chosen field does not linger invisibly.
    /// </summary>
    private static long StoredFieldInUse(IReadOnlyDictionary<string, object> stored, string bound, string field)
        => (MasterDataPayload.Fraction(stored, bound) ?? 0) == 0 ? StartDateField : MasterDataPayload.Number(stored, field) ?? 0;

    /// <summary>
    /// Both bounds are relative days, so from -30 to -1 passes and from -1 to -30 throws. A bound
    /// present with null Days is written as 0, which means unset.
    /// </summary>
    private static void AddPeriod(Dictionary<string, object> changes, string parameter, string startKey, string endKey, FilterPeriod period)
    {
        if (period.From?.Days is {} from && period.To?.Days is {} to && from > to)
            throw new ArgumentException(string.Create(CultureInfo.InvariantCulture, $"{parameter}: from ({from}) liegt nach to ({to}); from ist der frühere Zeitpunkt (negativ = Vergangenheit)."));

        if (period.From != null)
            changes[startKey] = ToDaysBeforeNow(period.From.Days);

        if (period.To != null)
            changes[endKey] = ToDaysBeforeNow(period.To.Days);
    }

    /// <summary>
    /// Examples: -30 becomes 30, 0 becomes 0.001, +7 becomes -7, and null becomes 0 (unset).
    /// </summary>
    private static double ToDaysBeforeNow(double? daysFromNow) => daysFromNow switch
    {
        null => 0,
        0 => Now,
        _ => -daysFromNow.Value
    };

    /// <summary>
    /// Inverse of ToDaysBeforeNow: 0 or missing gives null, 0.001 gives 0, and 30 gives -30.
    /// </summary>
    private static double? FromDaysBeforeNow(double? daysBeforeNow) => daysBeforeNow switch
    {
        null or 0 => null,
        _ when Math.Abs(daysBeforeNow.Value) <= Now => 0,
        _ => -daysBeforeNow.Value
    };

    private static Dictionary<string, object>? DescribePeriod(IReadOnlyDictionary<string, object> filter, string startKey, string endKey)
    {
        double? from = FromDaysBeforeNow(MasterDataPayload.Fraction(filter, startKey));
        double? to = FromDaysBeforeNow(MasterDataPayload.Fraction(filter, endKey));
        // Returns null when neither bound is set, so an unset period is reported as null rather
        // than as an empty pair.
        return from != null || to != null ? new Dictionary<string, object>
        {
            ["from"] = from,
            ["to"] = to
        } : null;
    }

    private static Dictionary<string, object>? DescribeDate(IReadOnlyDictionary<string, object> filter)
    {
        Dictionary<string, object>? period = DescribePeriod(filter, "MinAge", "MaxAge");
        if (period == null)
            return null;
        // A missing date-field number reads as 0.
        long start = MasterDataPayload.Number(filter, "StartField") ?? 0;
        long end = MasterDataPayload.Number(filter, "EndField") ?? 0;
        // Per bound the field in use drives the phrase; both described when
        // the two bounds differ.
        period["field"] = AdministrationValueLists.DateFields.ToName(period["from"] != null ? start : end);
        // Example: StartField 1 and EndField 2 with both bounds set gives field as the name of 1
        // and to_field as the name of 2.
        if (period["from"] != null && period["to"] != null && start != end)
            period["to_field"] = AdministrationValueLists.DateFields.ToName(end);
        return period;
    }

    private static void AddRange(Dictionary<string, object> changes, string key, FilterRange? range, Func<double, object> toBackend)
    {
        // Min and Max are written independently; a null range adds nothing.
        if (range?.Min is {} min)
            changes["Min" + key] = toBackend(min);
        if (range?.Max is {} max)
            changes["Max" + key] = toBackend(max);
    }

    /// <summary>
    /// Zero counts as unset, so a stored 0 is reported as null; if both ends are unset the whole
    /// range is null.
    /// </summary>
    private static object? DescribeRange<T>(T? min, T? max) where T : struct, IEquatable<T>
        => NullIfDefault(min) != null || NullIfDefault(max) != null
            ? new { min = NullIfDefault(min), max = NullIfDefault(max) }
            : null;

    /// <summary>
    /// Order is the condition's position in the caller list. A null Value is sent as an empty
    /// string and a missing Combine as "and". A field id not found in DataTypes gets the default
    /// data type.
    /// </summary>
    private static Dictionary<string, object>[] ToBackend(IReadOnlyList<UserFieldCondition> conditions, FilterUserFields userFields) => conditions
        .Select((condition, index) =>
        {
            long id = MasterDataReferences.Resolve(condition.Field, userFields.Fields, "Benutzerdefiniertes Feld");
            return new Dictionary<string, object>(StringComparer.Ordinal)
            {
                ["FieldRef"] = id,
                ["DataType"] = userFields.DataTypes.GetValueOrDefault(id),
                ["Compare"] = AdministrationValueLists.CompareOperators.ToValue(condition.Compare),
                ["Value"] = condition.Value ?? string.Empty,
                ["Combine"] = AdministrationValueLists.Combinations.ToValue(condition.Combine ?? "and"),
                ["Order"] = (long)index
            };
        })
        .ToArray();

    private static object[] DescribeConditions(object? stored, FilterUserFields userFields)
    {
        // Anything other than a JSON array, including a missing key, yields no conditions.
        if (stored is not JsonElement element || element.ValueKind != JsonValueKind.Array)
            return [];
        return element.EnumerateArray()
            .Select(BackendResponse.AsDictionary)
            .OrderBy(condition => MasterDataPayload.Number(condition, "Order") ?? 0)
            .Select<IReadOnlyDictionary<string, object>, object>(condition =>
            {
                long? id = MasterDataPayload.Number(condition, "FieldRef");
                return new
                {
                    field = new { id, name = userFields.Fields.FirstOrDefault(field => field.Id == id)?.Name },
                    compare = AdministrationValueLists.CompareOperators.ToName(MasterDataPayload.Number(condition, "Compare") ?? 0),
                    value = MasterDataPayload.Text(condition, "Value") ?? string.Empty,
                    combine = AdministrationValueLists.Combinations.ToName(MasterDataPayload.Number(condition, "Combine") ?? 0)
                };
            })
            .ToArray();
    }

    /// <summary>
    /// Returns null both for null and for the type's default value, for example 0 for long or
    /// double.
    /// </summary>
    internal static T? NullIfDefault<T>(T? value) where T : struct, IEquatable<T>
        => value is { } present && !present.Equals(default) ? value : null;
}
