/*
 * Four of these enums repeat an Rpc item enum member for member, so their values line up;
 * ItemFieldSet has no such counterpart.
 */
namespace Greyhound.Mcp.Services;

/// <summary>
/// Enums used by the public read-side service contract.
/// </summary>
public enum DateComparison
{
    LessEqual, Less, Equal, Greater, GreaterEqual,
}

public enum DateField
{
    StartDate, EndDate, Created, Modified,
}

public enum UserFieldComparison
{
    Equal, NotEqual, Starts, NotStarts, Ends, NotEnds, Contains, NotContains,
    Greater, GreaterEqual, Less, LessEqual,
}
/// <summary>
/// Three detail levels, Summary (0) to Full (2).
/// </summary>
public enum ItemFieldSet { Summary, Identifiers, Full }
public enum ItemOrderField { Group, User, Topic, Color, Priority, From, Subject, Number, Size, StartDate, EndDate, Created, Modified, Remind, Recipient, Id, None }
