/*
 * Holds optional signature text, kinds and group assignments; IsEmpty means none were given.
 */
namespace Greyhound.Mcp.Services
{
    public sealed record SignatureContent(string? Content = null, IReadOnlyList<string>? Kinds = null, IReadOnlyList<GroupAssignment>? Groups = null)
    {
        public bool IsEmpty => Content is null && Kinds is null && Groups is null;
    }
}
