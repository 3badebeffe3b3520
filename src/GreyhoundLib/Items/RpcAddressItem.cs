/*
 * Plain data shapes for item requests and replies. Every property is nullable and init-only, so a
 * value is set once in an initializer and anything left unset stays null. RpcDetailedItem carries
 * structured addresses, a property dictionary and user-field values. RpcListItem instead keeps
 * From and Recipients as plain strings and adds Created and Modified timestamps. RpcItemFilter
 * groups lists of reference ids, free-text SearchFor, numeric long selectors and an optional date
 * range.
 */
namespace Greyhound.Mcp.GreyhoundLib.Items;

public sealed class RpcAddressItem
{
    public string? Text { get; init; }
    public long? ContactRef { get; init; }
}

public sealed class RpcUserFieldItem
{
    /// <summary>
    /// Typed as object rather than the long used by RpcFilterUserFieldItem.FieldRef, so any value
    /// shape fits here.
    /// </summary>
    public object? FieldRef { get; init; }
    public string? Value { get; init; }
}

public sealed class RpcVariableItem
{
    public string? Name { get; init; }
    public string? Data { get; init; }
}

public sealed class RpcFilterUserFieldItem
{
    /// <summary>
    /// One entry of RpcItemFilter.UserFields; each of its four parts may be left null on its own.
    /// </summary>
    public long? FieldRef { get; init; }
    public RpcCompareOperator? Compare { get; init; }
    public string? Value { get; init; }
    public RpcCombineOperator? Combine { get; init; }
}

public sealed class RpcItemFilter
{
    public IReadOnlyList<long>? Ids { get; init; }
    public IReadOnlyList<long>? GroupRefs { get; init; }
    public IReadOnlyList<long>? UserRefs { get; init; }
    public IReadOnlyList<long>? TopicRefs { get; init; }
    public IReadOnlyList<long>? ColorRefs { get; init; }
    public IReadOnlyList<RpcFilterUserFieldItem>? UserFields { get; init; }
    public string? SearchFor { get; init; }
    public long? Kinds { get; init; }
    public long? States { get; init; }
    public long? Priorities { get; init; }
    public long? MustHaveFlags { get; init; }
    public long? MustNotHaveFlags { get; init; }
    public long? SearchFields { get; init; }
    /// <summary>
    /// Each bound of the range has its own matching field and operator property: StartField and
    /// StartOperator for StartDate, EndField and EndOperator for EndDate.
    /// </summary>
    public DateTimeOffset? StartDate { get; init; }
    public DateTimeOffset? EndDate { get; init; }
    public RpcItemDateField? StartField { get; init; }
    public RpcItemDateField? EndField { get; init; }
    public RpcItemOperator? StartOperator { get; init; }
    public RpcItemOperator? EndOperator { get; init; }
}

public sealed class RpcItemProperties
{
    /// <summary>
    /// A free-form name-to-value map; entries may hold null, and this type fixes no set of keys.
    /// </summary>
    public IReadOnlyDictionary<string, object?>? Values { get; init; }
}

public sealed class RpcDetailedItem
{
    public long? ID { get; init; }
    public long? RefID { get; init; }
    public long? GroupRef { get; init; }
    public long? UserRef { get; init; }
    public long? TopicRef { get; init; }
    public long? ColorRef { get; init; }
    public long? TemplateRef { get; init; }
    public RpcItemState? State { get; init; }
    public RpcItemKind? Kind { get; init; }
    public RpcItemPriority? Priority { get; init; }
    public long? Flags { get; init; }
    public RpcAddressItem? From { get; init; }
    public IReadOnlyList<RpcAddressItem>? Recipients { get; init; }
    public string? Subject { get; init; }
    public string? Number { get; init; }
    public RpcItemProperties? Properties { get; init; }
    public IReadOnlyList<RpcUserFieldItem>? UserFields { get; init; }
}

public sealed class RpcListItem
{
    public long? ID { get; init; }
    public long? GroupRef { get; init; }
    public long? UserRef { get; init; }
    public long? TopicRef { get; init; }
    public long? ColorRef { get; init; }
    public RpcItemState? State { get; init; }
    public RpcItemKind? Kind { get; init; }
    public RpcItemPriority? Priority { get; init; }
    public long? Flags { get; init; }
    public string? From { get; init; }
    public IReadOnlyList<string>? Recipients { get; init; }
    public string? Subject { get; init; }
    public string? Number { get; init; }
    public DateTimeOffset? Created { get; init; }
    public DateTimeOffset? Modified { get; init; }
}
