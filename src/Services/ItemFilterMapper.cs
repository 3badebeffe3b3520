using Greyhound.Mcp.Enrichment;
using System.Globalization;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Converts MCP names into server ids and expands list filters into a complete search mask.
///
/// Kept as a pure function (no I/O, no logging magic) so that it can be unit-tested against the
/// backend's search flag constants.
/// </summary>
public static class ItemFilterMapper
{
    // --- reference tables: stable English names from the MCP contract -------
    // Unknown names add no bit; a mask of 0 leaves the server default in place.
    static readonly IReadOnlyDictionary<string, int> KindFlags = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
    {
        ["email"] = 1, ["fax"] = 2, ["letter"] = 4, ["message"] = 8, ["call"] = 16,
        ["appointment"] = 32, ["task"] = 64, ["note"] = 128, ["contact"] = 256, ["file"] = 512
    };

    static readonly IReadOnlyDictionary<string, int> StateFlags = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
    {
        ["open"] = 1, ["new"] = 2, ["question"] = 4, ["answer"] = 8, ["done"] = 16,
        ["forward"] = 32, ["draft"] = 64, ["rejected"] = 128
    };

    static readonly IReadOnlyDictionary<string, int> PriorityFlags = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
    {
        ["lowest"] = 1, ["low"] = 2, ["normal"] = 4, ["high"] = 8, ["highest"] = 16
    };

    /// <summary>
    /// Builds a complete backend search dictionary (its English keys are the contract).
    ///
    /// The critical detail: setting "Kinds" replaces the server's default mask completely,
    /// so only the names the caller gave become bits.
    /// </summary>
    public static IReadOnlyDictionary<string, object> ToBackendFilter(ItemFilter filter, ReferenceCatalogAccessor catalog = null)
    {
        // Both bounds are present in every filter, even when nothing else is set.
        Dictionary<string, object> target = new(StringComparer.Ordinal) { ["MinClassified"] = -1, ["MaxClassified"] = -1 };
        Add(target, "ItemRefs", filter.Ids);
        AddMask(target, "Kinds", filter.Kinds, KindFlags);
        AddMask(target, "States", filter.States, StateFlags);
        AddReferences(target, "UserRefs", filter.Users, catalog?.Users, catalog?.UserLogins);
        AddReferences(target, "GroupRefs", filter.Groups, catalog?.Groups, catalog?.GroupPaths);
        AddReferences(target, "TopicRefs", filter.Topics, catalog?.Topics, catalog?.TopicPaths);
        AddReferences(target, "ColorRefs", filter.Colors, catalog?.Colors);
        // AddReferences writes this key only for an include list and AddComplement only for an
        // exclude list, and the two together throw. So each key is written at most once.
        AddComplement(target, "UserRefs", "users", filter.Users, filter.ExcludeUsers, null, true,
            catalog?.Users, catalog?.UserLogins);
        // Groups alone leave out the unassigned id 0, and users alone get no subtree expansion.
        AddComplement(target, "GroupRefs", "groups", filter.Groups, filter.ExcludeGroups, catalog?.GroupPaths, false,
            catalog?.Groups, catalog?.GroupPaths);
        AddComplement(target, "TopicRefs", "topics", filter.Topics, filter.ExcludeTopics, catalog?.TopicPaths, true,
            catalog?.Topics, catalog?.TopicPaths);
        AddComplement(target, "ColorRefs", "colors", filter.Colors, filter.ExcludeColors, null, true,
            catalog?.Colors);
        AddMask(target, "Priorities", filter.Priorities, PriorityFlags);
        AddMask(target, "PositiveFlags", filter.MustHaveFlags, ItemFlags.Mask);
        AddMask(target, "NegativeFlags", filter.MustNotHaveFlags, ItemFlags.Mask);
        // Mask = SearchIn, falling back to search in all fields (127) when SearchIn is empty or unmatched.
        if (!string.IsNullOrWhiteSpace(filter.Search))
        {
            target["SearchFor"] = filter.Search;
            // The 0x7F fallback is 127, every field bit set, used when SearchIn is empty or names
            // no known field.
            target["SearchFields"] = SearchFieldMask.Compute(filter.SearchIn, 0x7F);
        }
        AddDateRange(target, filter.DateRange);
        AddUserFieldFilters(target, filter.UserFieldFilters, catalog?.UserFields);
        return target;
    }

    static void AddDateRange(Dictionary<string, object> target, DateRange range)
    {
        // The bounds are independent; either may be sent alone, and both use the same range.Field.
        if (range?.From.HasValue == true)
        {
            target["StartDate"] = ServerTimestamps.ToServerSeconds(range.From.Value, null);
            target["StartField"] = (int)range.Field;
            target["StartOperator"] = (int)range.FromOperator;
        }
        if (range?.To.HasValue == true)
        {
            target["EndDate"] = ServerTimestamps.ToServerSeconds(range.To.Value, null);
            target["EndField"] = (int)range.Field;
            target["EndOperator"] = (int)range.ToOperator;
        }
    }

    static void AddUserFieldFilters(Dictionary<string, object> target,
        IReadOnlyList<UserFieldFilter> filters,
        IReadOnlyDictionary<string, string> catalog)
    {
        // A null or empty list adds no UserFields key at all.
        if (filters is not { Count: > 0 })
        {
            return;
        }
        // FieldRef takes precedence over FieldName; the name is resolved only when FieldRef is
        // null, and an unknown name throws. A null CombineWithOr counts as OR (1), and Order keeps
        // the caller's sequence.
        target["UserFields"] = filters.Select<UserFieldFilter, object>((filter, index) => new Dictionary<string, object>
        {
            ["FieldRef"] = filter.FieldRef ?? Resolve("user_field_filters", filter.FieldName ?? "", new[] { catalog }),
            ["Compare"] = (int)filter.Compare,
            ["Value"] = filter.Value,
            ["Combine"] = filter.CombineWithOr == false ? 0 : 1,
            ["Order"] = index
        }).ToArray();
    }

    /// <summary>
    /// Expands an "exclude" list into a complementary Only list.
    ///
    /// The result holds every known id from the catalogs except the excluded ones and, where paths
    /// are given, everything below them; with <paramref name="keepUnassigned"/> the unassigned id 0
    /// is kept as well.
    /// </summary>
    static void AddComplement(Dictionary<string, object> target, string key, string parameterName,
        IReadOnlyList<string> included, IReadOnlyList<string> excluded, IReadOnlyDictionary<string, string> paths,
        bool keepUnassigned, params IReadOnlyDictionary<string, string>[] catalogs)
    {
        if (excluded is not { Count: > 0 })
        {
            return;
        }
        // An empty include list does not count as combined; only a non-empty one together with
        // exclusions throws.
        if (included is { Count: > 0 })
        {
            throw new ArgumentException($"'{parameterName}' and 'exclude_{parameterName}' cannot be combined.", nameof(excluded));
        }

        // Unknown excluded names throw here, before anything is written to the target.
        HashSet<long> removed = excluded.Select(value => Resolve(key, value, catalogs)).ToHashSet();
        if (paths != null)
        {
            // Paths operate on the ancestor principle: no subtree members are returned for any excluded entry.
            foreach (long id in removed.ToArray())
            {
                // This loops over a snapshot because the set grows inside the loop. Added children
                // are not expanded again, but the prefix test already reaches every depth, since
                // each path holds its full ancestry.
                if (paths.TryGetValue(id.ToString(CultureInfo.InvariantCulture), out string path))
                {
                    // The " > " separator keeps siblings apart: excluding "A > B" gives the prefix
                    // "A > B > ", which matches "A > B > C" and "A > B > C > D" but not "A > BC".
                    string prefix = path + " > ";
                    foreach (KeyValuePair<string, string> candidate in paths)
                    {
                        if (candidate.Value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) &&
                            long.TryParse(candidate.Key, out long childId))
                        {
                            removed.Add(childId);
                        }
                    }
                }
            }
        }

        // The allowed list is the union of all parseable catalog keys, minus the removed ids,
        // deduplicated and sorted ascending. With no catalogs it is empty, or holds only 0 when
        // keepUnassigned is set.
        List<long> allowed = catalogs.Where(catalog => catalog != null).SelectMany(catalog => catalog.Keys)
            .Select(id => long.TryParse(id, out long value) ? value : (long?)null)
            .Where(id => id.HasValue).Select(id => id.Value).Where(id => !removed.Contains(id))
            .Distinct().OrderBy(id => id).ToList();
        if (keepUnassigned)
        {
            // The unassigned id 0 goes first and is added regardless of what was excluded.
            allowed.Insert(0, 0);
        }
        target[key] = allowed.ToArray();
    }

    static void Add<T>(Dictionary<string, object> target, string key, IReadOnlyList<T> values)
    {
        if (values is { Count: > 0 })
        {
            target[key] = values;
        }
    }

    static void AddReferences(Dictionary<string, object> target, string key, IReadOnlyList<string> values,
        params IReadOnlyDictionary<string, string>[] catalogs)
    {
        if (values is { Count: > 0 })
        {
            target[key] = values.Select(value => Resolve(key, value, catalogs)).ToArray();
        }
    }

    static long Resolve(string key, string value, IReadOnlyDictionary<string, string>[] catalogs)
    {
        // An all-digit value is taken as an id without any catalog check. Names are compared
        // ignoring case, and the first match wins in catalog order, for example Users before
        // UserLogins.
        if (long.TryParse(value, out long numeric))
        {
            return numeric;
        }
        foreach (IReadOnlyDictionary<string, string> catalog in catalogs.Where(catalog => catalog != null))
        {
            foreach (KeyValuePair<string, string> pair in catalog!)
            {
                if (string.Equals(pair.Value, value, StringComparison.OrdinalIgnoreCase) && long.TryParse(pair.Key, out numeric))
                {
                    return numeric;
                }
            }
        }
        throw new ArgumentException($"Unknown {key} filter value '{value}'. Use list_users, list_groups, list_topics or list_colors to look up a valid name or id.", nameof(value));
    }

    static void AddMask(Dictionary<string, object> target, string key, IReadOnlyList<string> values, IReadOnlyDictionary<string, int> flags)
    {
        if (values == null)
        {
            return; // argument not specified → server default
        }
        int mask = values.Where(flags.ContainsKey).Sum(value => flags[value]);
        // An empty list or one with only unknown names gives 0, and like a null list it leaves the
        // server default in place.
        if (mask != 0)
        {
            target[key] = mask;
        }
    }
}

/// <summary>
/// Translation of "scope the search to these fields" into the
/// backend's SearchFields bit mask (bits 1/2/4/8/16/32/64).
/// </summary>
/// <remarks>
/// Names, not raw numbers, are the MCP-facing contract. Total mask 127 = search in all fields.
/// </remarks>
internal static class SearchFieldMask
{
    static readonly Dictionary<string, int> Flags = new(StringComparer.OrdinalIgnoreCase)
    {
        ["address"] = 1,
        ["subject"] = 2,
        ["data"] = 4,
        ["number"] = 8,
        ["user_fields"] = 16,
        ["remarks"] = 32,
        ["attachments"] = 64,
    };

    /// <summary>
    /// Combined mask of the named fields; <paramref name="fallbackWhenUnmatched"/> when
    /// <paramref name="fields"/> is empty or matches no known field.
    /// </summary>
    public static int Compute(IReadOnlyList<string> fields, int fallbackWhenUnmatched = 0)
    {
        if (fields is not { Count: > 0 })
        {
            return fallbackWhenUnmatched;
        }
        // Bits are ORed, so repeated names are harmless and unknown names add nothing.
        int mask = fields.Aggregate(0, (current, field) => current | (Flags.TryGetValue(field, out int bit) ? bit : 0));
        // For example ["subject", "remarks"] gives 2 | 32 = 34, while ["foo"] gives the fallback.
        return mask != 0 ? mask : fallbackWhenUnmatched;
    }
}

/// <summary>
/// ItemValueFlags mask for a list call, derived from the same knobs a caller already controls.
///
/// Identifiers requests a single bit only; the other modes request the list mask and add the
/// full-body bit when a snippet, the full body or HTML is wanted.
/// </summary>
internal static class ListValueMask
{
    public const int Remarks = 2;

    const long IdentifierMask = 524288L;

    const long ListMask = 924844031L;

    // bit 30 (FullBody)
    const long FullBody = 1073741824L;

    /// <summary>
    /// ListMask (924844031) is below bit 30, so adding FullBody equals setting the bit: 924844031 +
    /// 1073741824 = 1998585855.
    /// </summary>
    public static long Compute(ItemFilter filter) => filter.Fields switch
    {
        ItemFieldSet.Identifiers => IdentifierMask,
        _ => ListMask +
             ((filter.IncludeBodySnippet || filter.IncludeFullBody || filter.IncludeHtml)
                 ? FullBody
                 : 0L)
    };
}
