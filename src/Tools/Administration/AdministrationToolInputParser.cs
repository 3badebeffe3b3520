using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

using Greyhound.Mcp.Services;

namespace Greyhound.Mcp.Tools.Administration;

/// <summary>
/// Turns the raw JSON the agent sends into the typed values the service facade takes, and rejects what it does not
/// understand with a message that says what would be accepted.
/// </summary>
static class AdministrationToolInputParser
{
    /// <summary>Group references, plain (taken as-is) or as { group, default_for } — the template editor's shape.</summary>
    public static GroupAssignment[]? GroupAssignments(JsonElement[]? values, string parameterName) =>
        values?.Select(value => GroupAssignment(value, parameterName)).ToArray();

    /// <summary>
    /// A date period as the editor's filter section widget writes it: { from, to, field } with a signed number of days
    /// from today (null = open-ended; <c>from</c> negative = past) and the date-typed field it applies to. The field is
    /// only accepted when <paramref name="withField"/> is set.
    /// </summary>
    public static FilterPeriod? Period(JsonElement? value, string parameterName, bool withField = false)
    {
        if (IsMissing(value))
        {
            return null;
        }

        RequireObject(value!.Value, parameterName, withField ? "'from', 'to' and/or 'field'" : "'from' and/or 'to'");
        // 'field' is only read in field mode. Without it, its presence is rejected just below.
        var field = withField ? OptionalString(value.Value, "field") : null;

        // A field where none is accepted is rejected rather than silently ignored.
        if (!withField && value.Value.TryGetProperty("field", out _))
        {
            throw new ArgumentException(parameterName + " has no 'field'.", parameterName);
        }

        // Each bound keeps three states apart. An absent 'from' gives a null bound, 'from': null
        // gives an open-ended bound, and 'from': -7 means seven days ago.
        return new FilterPeriod(PeriodBound(value.Value, "from", parameterName), PeriodBound(value.Value, "to", parameterName), field);
    }

    /// <summary>The icon and position the editor binds to one heading or tab.</summary>
    public static FilterAppearance? Appearance(JsonElement? icon, JsonElement? position)
    {
        // The icon is kept as its raw JSON element, whatever its kind.
        object? glyph = IsMissing(icon) ? null : icon!.Value;
        var placement = Position(position, "position");
        // The result is null only when both icon and position are missing.
        return glyph is null && placement is null ? null : new FilterAppearance(glyph, placement);
    }

    /// <summary>The editor's slider range (<c>min</c>/<c>max</c>): null = unbounded.</summary>
    public static FilterRange? Range(JsonElement? value, string parameterName, bool wholeNumbers = false)
    {
        if (IsMissing(value))
        {
            return null;
        }

        RequireObject(value!.Value, parameterName, "'min' and/or 'max'");
        return new FilterRange(Bound(value.Value, "min", parameterName, wholeNumbers), Bound(value.Value, "max", parameterName, wholeNumbers));
    }

    /// <summary>Bound boolean flags: names with true, false, or null to leave unbound.</summary>
    public static Dictionary<string, bool?>? Flags(JsonElement? value, string parameterName)
    {
        if (IsMissing(value))
        {
            return null;
        }

        RequireObject(value!.Value, parameterName, "flag names with true, false or null");
        // Names are compared ordinally, so "Active" and "active" are separate flags. The same name
        // twice in one object makes ToDictionary throw.
        return value.Value.EnumerateObject().ToDictionary(flag => flag.Name, flag => flag.Value.ValueKind switch
        {
            JsonValueKind.True => (bool?)true,
            JsonValueKind.False => false,
            JsonValueKind.Null => null,
            _ => throw new ArgumentException(parameterName + "." + flag.Name + " must be true, false or null.", parameterName),
        }, StringComparer.Ordinal);
    }

    /// <summary>A filter tab's free-text search: { text, fields? } with the field names to search in.</summary>
    public static FilterSearch? Search(JsonElement? value, string parameterName)
    {
        if (IsMissing(value))
        {
            return null;
        }

        if (value!.Value.ValueKind != JsonValueKind.Object || !value.Value.TryGetProperty("text", out var text) || text.ValueKind != JsonValueKind.String)
        {
            throw new ArgumentException(parameterName + " must be an object with a string 'text' and optional 'fields'.", parameterName);
        }

        // A 'fields' member that is not an array is ignored, and the search then has no field
        // list. Null entries become empty strings. Any other non-string entry makes GetString
        // throw.
        var fields = value.Value.TryGetProperty("fields", out var fieldNames) && fieldNames.ValueKind == JsonValueKind.Array
            ? fieldNames.EnumerateArray().Select(name => name.GetString() ?? string.Empty).ToArray()
            : null;
        return new FilterSearch(text.GetString() ?? string.Empty, fields);
    }

    /// <summary>The editor's User field recognition: { regex, match, remove_chars } — how source tags are recognised.</summary>
    public static UserFieldRecognition? Recognition(JsonElement? value, string parameterName)
    {
        if (IsMissing(value))
        {
            return null;
        }

        RequireObject(value!.Value, parameterName, "'regex', 'match' and/or 'remove_chars'");
        return new UserFieldRecognition(OptionalString(value.Value, "regex"), OptionalString(value.Value, "match"), OptionalString(value.Value, "remove_chars"));
    }

    /// <summary>The editor's ordered condition list: { field (name or ID), compare, value, combine }.</summary>
    public static UserFieldCondition[]? UserFieldConditions(JsonElement[]? values, string parameterName) =>
        values?.Select(value =>
        {
            // The entries keep their input order, and the first malformed one aborts the whole
            // list.
            if (value.ValueKind != JsonValueKind.Object || !value.TryGetProperty("field", out var field) || !value.TryGetProperty("compare", out var compare))
            {
                throw new ArgumentException(parameterName + ": every entry needs 'field' (name or ID) and 'compare'.", parameterName);
            }

            // 'field' stays a JsonElement because it may be a name or an ID. A present 'value' or
            // 'combine' is passed on as its JSON text, while an absent one gives null.
            return new UserFieldCondition(
                field,
                compare.ToString(),
                value.TryGetProperty("value", out var conditionValue) ? conditionValue.ToString() : null,
                value.TryGetProperty("combine", out var combine) ? combine.ToString() : null);
        }).ToArray();

    /// <summary>A tab's position among its siblings, as the editor writes it: "first"/"last" or { before } / { after }.</summary>
    static FilterPosition? Position(JsonElement? value, string parameterName)
    {
        if (IsMissing(value))
        {
            return null;
        }

        if (value!.Value.ValueKind == JsonValueKind.String)
        {
            // Any string is taken as the relation itself, with no target filter.
            return new FilterPosition(value.Value.GetString() ?? string.Empty, null);
        }

        if (value.Value.ValueKind == JsonValueKind.Object)
        {
            // 'before' is tried first, so an object that has both takes 'before'. A target that is
            // neither a string nor a number falls through to the throw below, as does an object
            // with neither member.
            foreach (var relation in new[] { "before", "after" })
            {
                if (value.Value.TryGetProperty(relation, out var id) && id.ValueKind is JsonValueKind.String or JsonValueKind.Number)
                {
                    return new FilterPosition(relation, id);
                }
            }
        }

        throw new ArgumentException("position must be \"first\", \"last\", {\"before\": <filter>} or {\"after\": <filter>}.", parameterName);
    }

    /// <summary>Null or missing: the parameter was not given (JSON null counts — an agent passing null means "leave it").</summary>
    static bool IsMissing([NotNullWhen(false)] JsonElement? value) =>
        !value.HasValue || value.Value.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null;

    /// <summary>Every object-shaped argument says its shape on failure.</summary>
    static void RequireObject(JsonElement value, string parameterName, string expected)
    {
        if (value.ValueKind != JsonValueKind.Object)
        {
            throw new ArgumentException(parameterName + " must be an object with " + expected + ".", parameterName);
        }
    }

    /// <summary>
    /// One period bound from the editor: absent (not given), null (open-ended on this side) or a signed day offset.
    /// </summary>
    static PeriodBound? PeriodBound(JsonElement period, string name, string parameterName)
    {
        if (!period.TryGetProperty(name, out var bound))
        {
            return null;
        }

        if (bound.ValueKind == JsonValueKind.Null)
        {
            return new PeriodBound(null);
        }

        // Only JSON numbers are accepted, and fractions such as 1.5 days pass through unchanged.
        if (bound.ValueKind != JsonValueKind.Number || !bound.TryGetDouble(out var days))
        {
            throw new ArgumentException(parameterName + "." + name + " must be a number of days (negative = past) or null.", parameterName);
        }

        return new PeriodBound(days);
    }

    /// <summary>A slider bound: absent (not given), null (zero: the slider's own start stands) or a non-negative number.</summary>
    static double? Bound(JsonElement range, string name, string parameterName, bool wholeNumbers)
    {
        if (!range.TryGetProperty(name, out var bound))
        {
            return null;
        }

        if (bound.ValueKind == JsonValueKind.Null)
        {
            // Null here means zero, not "not given": only an absent 'max' or 'min' yields null. So
            // {"min": null} sends 0, while {} leaves both bounds unset.
            return 0;
        }

        // The check for whole numbers compares with Math.Floor, so 3.0 passes and 2.5 fails.
        // Negative values always fail, even when whole numbers are not required. Numeric strings
        // such as "5" fail because the kind must be Number.
        if (bound.ValueKind != JsonValueKind.Number || !bound.TryGetDouble(out var amount)
            || amount < 0 || (wholeNumbers && amount != Math.Floor(amount)))
        {
            throw new ArgumentException($"{parameterName}.{name} must be a non-negative {(wholeNumbers ? "whole number" : "number")} or null.", parameterName);
        }

        return amount;
    }

    /// <summary>An optional string member the editor's text edits write, as its own text (null: not set).</summary>
    static string? OptionalString(JsonElement value, string name) =>
        value.TryGetProperty(name, out var member) && member.ValueKind != JsonValueKind.Null ? member.ToString() : null;

    /// <summary>One group entry from the editor: a plain reference or { group, default_for }.</summary>
    static GroupAssignment GroupAssignment(JsonElement value, string parameterName)
    {
        if (value.ValueKind != JsonValueKind.Object)
        {
            // Any non-object, including a number or a string, is taken whole as the group
            // reference with no default kinds.
            return new GroupAssignment(value, null);
        }

        if (!value.TryGetProperty("group", out var reference))
        {
            throw new ArgumentException(parameterName + ": every object entry needs 'group' (name, path or ID).", parameterName);
        }

        // As with search fields, a 'default_for' that is not an array is ignored, and null kinds
        // become empty strings.
        var defaultFor = value.TryGetProperty("default_for", out var kinds) && kinds.ValueKind == JsonValueKind.Array
            ? kinds.EnumerateArray().Select(kind => kind.GetString() ?? string.Empty).ToArray()
            : null;
        return new GroupAssignment(reference, defaultFor);
    }
}
