namespace Greyhound.Mcp.Services;

/// <summary>
/// Normalized filter criteria; criteria left unset are null.
/// </summary>
/// <param name="Groups">Groups.</param>
/// <param name="Users">Users.</param>
/// <param name="Topics">Topics.</param>
/// <param name="Colors">Colors.</param>
/// <param name="States">States.</param>
/// <param name="Kinds">Kinds.</param>
/// <param name="Priorities">Priorities.</param>
/// <param name="Flags">Flags by name.</param>
/// <param name="Search">Free-text search.</param>
public sealed record FilterCriteria(
    IReadOnlyList<object>? Groups = null,
    IReadOnlyList<object>? Users = null,
    IReadOnlyList<object>? Topics = null,
    IReadOnlyList<object>? Colors = null,
    IReadOnlyList<string>? States = null,
    IReadOnlyList<string>? Kinds = null,
    IReadOnlyList<string>? Priorities = null,
    IReadOnlyDictionary<string, bool?>? Flags = null,
    FilterSearch? Search = null)
{
    /// <summary>No criteria at all.</summary>
    public bool IsEmpty => Groups is null && Users is null && Topics is null && Colors is null
        && States is null && Kinds is null && Priorities is null && Flags is null && Search is null;
}

/// <summary>Free-text search over the listed fields.</summary>
/// <param name="Text">Searched text.</param>
/// <param name="Fields">Which fields to search.</param>
public sealed record FilterSearch(string Text, IReadOnlyList<string>? Fields = null);
