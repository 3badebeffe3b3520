/*
 * Defines the shapes that hold reference catalogues. UserFieldDefinition describes one user field,
 * and ReferenceCatalogAccessor keeps each catalogue as a string-keyed dictionary behind a settable
 * property. A refresh assigns whole new dictionaries, and code that holds the accessor sees them
 * on its next read, while code that copied out a dictionary keeps the old one.
 */
namespace Greyhound.Mcp.Enrichment;

public sealed record UserFieldDefinition(
    string Name,
    string Description,
    int DataType,
    bool ReadOnly,
    int Protects);

/// <summary>
/// Mutable holder for the live reference catalogues so a refresh can swap
/// in new dictionaries without breaking captured references.
/// </summary>
public sealed class ReferenceCatalogAccessor
{
    /// <summary>
    /// Each default is an empty map with ordinal, case-sensitive keys. A replacement map keeps its
    /// own comparer, since the setter accepts any read-only dictionary.
    /// </summary>
    public IReadOnlyDictionary<string, string> Groups { get; set; } =
        new Dictionary<string, string>(StringComparer.Ordinal);

    public IReadOnlyDictionary<string, string> GroupEmails { get; set; } =
        new Dictionary<string, string>(StringComparer.Ordinal);

    public IReadOnlyDictionary<string, string> GroupPaths { get; set; } =
        new Dictionary<string, string>(StringComparer.Ordinal);

    public IReadOnlyDictionary<string, string> Users { get; set; } =
        new Dictionary<string, string>(StringComparer.Ordinal);

    public IReadOnlyDictionary<string, string> UserLogins { get; set; } =
        new Dictionary<string, string>(StringComparer.Ordinal);

    public IReadOnlyDictionary<string, string> Topics { get; set; } =
        new Dictionary<string, string>(StringComparer.Ordinal);

    public IReadOnlyDictionary<string, string> TopicPaths { get; set; } =
        new Dictionary<string, string>(StringComparer.Ordinal);

    public IReadOnlyDictionary<string, string> Colors { get; set; } =
        new Dictionary<string, string>(StringComparer.Ordinal);

    public IReadOnlyDictionary<string, string> UserFields { get; set; } =
        new Dictionary<string, string>(StringComparer.Ordinal);

    public IReadOnlyDictionary<string, UserFieldDefinition> UserFieldDefinitions { get; set; } =
        new Dictionary<string, UserFieldDefinition>(StringComparer.Ordinal);
}
