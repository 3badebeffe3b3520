/*
 * Holds fixed name-to-number tables for administration values: mailbox states, item kinds,
 * priorities, item and filter flags, user-field settings, date fields, comparison operators and
 * search fields. Each table is a FlagSet labelled with a key string. Two helpers turn stored
 * numbers back into names and handle extra codes that the tables lack. Typed records carry parsed
 * period, range and user-field condition filters. FilterUserFields pairs the assignment
 * definitions read from a JSON list with a lookup from each entry's ID to its data type.
 */
using System.Text.Json;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Strictly parsed administration value lists plus range and period filter
/// values used by the saved-filter tools.
/// </summary>
public static class AdministrationValueLists
{
    /// <summary>
    /// Code 2 is reported as conditional by VisibilityName but is absent from the Visibility table,
    /// which holds only 0 and 1.
    /// </summary>
    private const long ConditionalVisibility = 2;
    public const long LegacyIntegerDataType = 1;
    public const long IntegerDataType = 2;

    /// <summary>
    /// The legacy code is checked before the DataTypes table is used, so DataTypeName(1) returns
    /// "integer" here, and DataTypeName(2) reaches the table and also gets "integer".
    /// </summary>
    public static string DataTypeName(long value) =>
        value == LegacyIntegerDataType ? "integer" : DataTypes.ToName(value);

    /// <summary>
    /// Follows the same pattern as DataTypeName: 2 short-circuits to "conditional", while 0 and 1
    /// go to the Visibility table.
    /// </summary>
    public static string VisibilityName(long value) =>
        value == ConditionalVisibility ? "conditional" : Visibility.ToName(value);

    /// <summary>Mailbox flags shared by contacts, inbox and archive.</summary>
    public static FlagSet States { get; } = new("states",
        ("open", 1), ("new", 2), ("question", 4), ("answer", 8),
        ("done", 16), ("forward", 32), ("draft", 64), ("rejected", 128));

    /// <summary>Strict filter kinds.</summary>
    public static FlagSet Kinds { get; } = new("kinds",
        ("email", 1), ("fax", 2), ("letter", 4), ("message", 8), ("call", 16),
        ("appointment", 32), ("task", 64), ("note", 128), ("contact", 256), ("file", 512));

    /// <summary>Shared item priorities accepted by all discovery filters.</summary>
    public static FlagSet Priorities { get; } = new("priorities",
        ("lowest", 1), ("low", 2), ("normal", 4), ("high", 8), ("highest", 16));

    /// <summary>
    /// Exact item flag names returned in listings and accepted by item updates.
    /// The complete set ends at <c>archiveFailure</c>; there is no
    /// <c>filterAssigned</c> or <c>filterWillBeAssigned</c> flag.
    /// </summary>
    public static FlagSet ItemFlags { get; } = new("flags",
        ("read", 1), ("deleted", 2), ("escalated", 4), ("spam", 8),
        ("failure", 16), ("waiting", 32), ("unsent", 64), ("attachment", 128),
        ("wholeday", 256), ("recurrence", 512), ("unclassifiable", 1024),
        ("protocol", 2048), ("remarks", 4096), ("useHtml", 8192), ("eml", 16384),
        ("deliveryNotification", 32768), ("campaign", 65536), ("archiveFailure", 131072));

    /// <summary>
    /// Filter-only item flags.
    /// <c>archiveFailure</c> is deliberately absent.
    /// </summary>
    public static FlagSet FilterFlags { get; } = new("flags",
        ("read", 1), ("deleted", 2), ("escalated", 4), ("spam", 8),
        ("failure", 16), ("waiting", 32), ("unsent", 64), ("attachment", 128),
        ("recurrence", 512), ("unclassifiable", 1024), ("remarks", 4096));

    /// <summary>
    /// Names the first three SearchFields entries (address 1, subject 2, data 4), whose bits add up
    /// to 7.
    /// </summary>
    public static IReadOnlyList<string> DefaultSearchFields { get; } =
        ["address", "subject", "data"];


    /// <summary>
    /// User-field kinds: the item kinds plus <c>user</c> (1024).
    /// </summary>
    public static FlagSet UserFieldKinds { get; } = new("kinds",
        ("email", 1), ("fax", 2), ("letter", 4), ("message", 8), ("call", 16),
        ("appointment", 32), ("task", 64), ("note", 128), ("contact", 256),
        ("file", 512), ("user", 1024));

    /// <summary>
    /// The codes skip 1 and 6; code 1 is turned into a name only through DataTypeName.
    /// </summary>
    public static FlagSet DataTypes { get; } = new("data_type",
        ("string", 0), ("integer", 2), ("boolean", 3), ("dateTime", 4),
        ("float", 5), ("currency", 7), ("list", 8));

    public static FlagSet Visibility { get; } = new("visible",
        ("no", 0), ("yes", 1));

    /// <summary>
    /// Each protection is a distinct power of two from 1 to 16384, so several combine into one
    /// value: delete, name and readOnly together give 19.
    /// </summary>
    public static FlagSet UserFieldProtections { get; } = new("protects",
        ("delete", 1), ("name", 2), ("description", 4), ("visible", 8),
        ("readOnly", 16), ("dataType", 32), ("kinds", 64), ("validation", 128),
        ("values", 256), ("regex", 512), ("match", 1024), ("removeChars", 2048),
        ("weight", 4096), ("displayFormat", 8192), ("highlight", 16384));

    /// <summary>
    /// Unlike the bit sets above, these codes run 0, 1, 2, 3 and each names a single field.
    /// </summary>
    public static FlagSet DateFields { get; } = new("field",
        ("startDate", 0), ("endDate", 1), ("created", 2), ("modified", 3));

    /// <summary>
    /// These are sequential codes from 0 to 11. Among the first eight, each negated operator takes
    /// the odd code after its positive form, such as contains 6 and notContains 7.
    /// </summary>
    public static FlagSet CompareOperators { get; } = new("compare",
        ("equal", 0), ("notEqual", 1), ("starts", 2), ("notStarts", 3),
        ("ends", 4), ("notEnds", 5), ("contains", 6), ("notContains", 7),
        ("greater", 8), ("greaterEqual", 9), ("less", 10), ("lessEqual", 11));

    public static FlagSet Combinations { get; } = new("combine",
        ("and", 0), ("or", 1));

    /// <summary>
    /// These are bit values, so a selection of address and remarks is 1 + 32 = 33.
    /// </summary>
    public static FlagSet SearchFields { get; } = new("search_fields",
        ("address", 1), ("subject", 2), ("data", 4), ("number", 8),
        ("userFields", 16), ("remarks", 32), ("attachments", 64));
}

/// <summary>Lower or upper period bound, expressed in days.</summary>
public sealed record PeriodBound(double? Days);

/// <summary>
/// Date or reminder period.
/// </summary>
public sealed record FilterPeriod(PeriodBound? From = null, PeriodBound? To = null, string? Field = null);

public sealed record UserFieldCondition(object Field, string Compare, string? Value, string? Combine);

/// <summary>
/// Either bound may be null to leave that side of the range open.
/// </summary>
public sealed record FilterRange(double? Min = null, double? Max = null);

/// <summary>Parsed, typed advanced filter values; absent means omitted.</summary>
public sealed record AdvancedFilterCriteria(FilterPeriod? Date = null,
    FilterPeriod? Remind = null, FilterRange? SizeKb = null,
    IReadOnlyList<UserFieldCondition>? UserFieldConditions = null)
{
    /// <summary>
    /// True only when all four parts are null; a present but empty condition list still makes the
    /// criteria non-empty.
    /// </summary>
    public bool IsEmpty => Date is null && Remind is null && SizeKb is null &&
        UserFieldConditions is null;
}

public sealed record FilterUserFields(IReadOnlyList<AssignmentDefinition> Fields,
    IReadOnlyDictionary<long, long> DataTypes)
{
    public static FilterUserFields From(JsonElement list)
    {
        // The entries are materialised once because the dictionary below enumerates them.
        var entries = MasterDataReferences.ListEntries(list).ToArray();
        // Any entry without a numeric DataType that fits in a long maps to 0, which is the string
        // code in DataTypes. A missing or non-integer ID throws from GetProperty or GetInt64, and
        // ToDictionary throws on a repeated ID.
        return new(MasterDataReferences.ToDefinitions(list), entries.ToDictionary(
            entry => entry.GetProperty("ID").GetInt64(),
            entry => entry.TryGetProperty("DataType", out var type) &&
                type.ValueKind == JsonValueKind.Number && type.TryGetInt64(out var value)
                    ? value : 0L));
    }
}
