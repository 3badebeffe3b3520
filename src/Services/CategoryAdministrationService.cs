/*
 * Lists categories with the names of their assigned users, optionally keeping only categories
 * whose name contains the query, case-insensitively. The user list is fetched first, then the
 * category list, and each category's UserRefs are resolved against those users. The result holds a
 * count and the category summaries. Any exception becomes an error result from
 * ServiceExecutionRules.ConvertException instead of propagating.
 */
using Greyhound.Mcp.Client;

namespace Greyhound.Mcp.Services;

/// <summary>Categories with their assigned users.</summary>
public sealed class CategoryAdministrationService(ICategoryAdministrationClient client)
{
    public async Task<IReadOnlyDictionary<string, object>> ListCategoriesAsync(string? query, CancellationToken cancellationToken = default)
    {
        try
        {
            // Users are loaded before categories so each summary can attach user names.
            var users = MasterDataReferences.ToUserDefinitions(await BackendResponse.RawAsync(client.User.GetListAsync(null, cancellationToken)));
            var entries = MasterDataReferences.ListEntries(await BackendResponse.RawAsync(client.Category.GetListAsync(true, cancellationToken)))
                .Select(BackendResponse.AsDictionary)
                .Where(category => string.IsNullOrWhiteSpace(query) || (MasterDataPayload.Text(category, "Name") ?? string.Empty).Contains(query.Trim(), StringComparison.OrdinalIgnoreCase))
                .Select(category => Summary(category, users))
                .ToArray();
            return new Dictionary<string, object> { ["count"] = entries.Length, ["categories"] = entries };
        }
        catch (Exception exception)
        {
            // The catch also covers cancellation, since it takes every Exception.
            return ServiceExecutionRules.ConvertException("list_categories", exception, "Retry; if it keeps failing, check the GREYHOUND connection.");
        }
    }

    /// <summary>
    /// A user id missing from the user list appears with a null name.
    /// </summary>
    private static Dictionary<string, object> Summary(IReadOnlyDictionary<string, object> category, IReadOnlyList<AssignmentDefinition> users) => new()
    {
        ["id"] = MasterDataPayload.Number(category, "ID"),
        ["name"] = MasterDataPayload.Text(category, "Name"),
        ["users"] = MasterDataPayload.LongList(category.GetValueOrDefault("UserRefs")).Select(id => (object)new { id, name = users.FirstOrDefault(user => user.Id == id)?.Name }).ToArray()
    };
}
