using System.Text.Json;
using Greyhound.Mcp.GreyhoundLib;
using ModelContextProtocol.Server;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Turns a string-valued parameter into bits of an API bit mask, by visible name — for example the
/// <c>kinds</c> value <c>email, note</c>.
///
/// The name/bit pairs mirror the backend's masks, so the mapping is part of the
/// contract and must not be reordered.
/// </summary>
public sealed class FlagSet(string parameter, params (string Name, long Value)[] values)
{
    /// <summary>The visible names, in spec order.</summary>
    public IReadOnlyList<string> Names { get; } = values.Select(entry => entry.Name).ToArray();

    /// <summary>Same value set, different parameter in the error message.</summary>
    public FlagSet For(string otherParameter) => new(otherParameter, values);

    /// <summary>Combines names into the mask. Whitespace around names is allowed. An unknown name
    /// fails with the list of allowed values.</summary>
    public long ToMask(IReadOnlyList<string> names) => names.Aggregate(0L, (mask, name) => mask | ToValue(name));

    /// <summary>Names of all bits set in this mask, in spec order. Unknown bits are silently ignored.</summary>
    public string[] ToNames(long mask) => values
        .Where(entry => entry.Value != 0 && (mask & entry.Value) == entry.Value)
        .Select(entry => entry.Name)
        .ToArray();

    /// <summary>Value for a single name, case-insensitive, surrounding whitespace trimmed.</summary>
    public long ToValue(string name)
    {
        // With no match, FirstOrDefault yields (null, 0), and the null name marks the miss. With
        // duplicate names, the first entry wins.
        var (valueName, valueMask) = values.FirstOrDefault(entry =>
            string.Equals(entry.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
        // An unknown name throws rather than contributing 0. ToMask therefore fails on the whole
        // list instead of silently dropping a bit.
        return valueName is not null
            ? valueMask
            : throw new ArgumentException(
                $"{parameter}: unbekannter Wert '{name}'. Erlaubt: {string.Join(", ", Names)}.");
    }

    /// <summary>Name for a single value, or null for values without a name.</summary>
    public string? ToName(long value) => values.FirstOrDefault(entry => entry.Value == value).Name;
}
