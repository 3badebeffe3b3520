/*
 * Service contract for reading items, threads, counts, contacts, correspondence and reminders,
 * each returning an untyped object asynchronously.
 */
namespace Greyhound.Mcp.Services;

/// <summary>
/// Read-only contract for item/message inspection — list/get/threads/count/
/// thread-last-modified.
/// </summary>
public interface IReadService
{
    Task<object> ListItemsAsync(ItemFilter filter, CancellationToken cancellationToken = default);
    Task<object> GetItemAsync(long itemId, ReadDetailOptions details, CancellationToken cancellationToken = default);
    /// <summary>
    /// A thread is named by its number string, and the item id is optional.
    /// </summary>
    Task<object> GetThreadAsync(string threadNumber, long? itemId, ReadDetailOptions details, CancellationToken cancellationToken = default);
    Task<object> GetThreadLastModifiedAsync(string threadNumber, CancellationToken cancellationToken = default);
    /// <summary>
    /// maxCount may be null, and unbounded and exact are separate flags passed with it.
    /// </summary>
    Task<object> CountItemsAsync(ItemFilter filter, int? maxCount, bool unbounded, bool exact, CancellationToken cancellationToken = default);
    /// <summary>
    /// kinds and searchIn are lists of strings rather than enums, given together with a result
    /// limit.
    /// </summary>
    Task<object> SearchContactsAsync(string query, int limit, IReadOnlyList<string> kinds, IReadOnlyList<string> searchIn, CancellationToken cancellationToken = default);
    Task<object> ListCorrespondenceAsync(string nameOrEmail, string mode, int limit, ReadDetailOptions details, CancellationToken cancellationToken = default);
    Task<object> ListRemindersAsync(CancellationToken cancellationToken = default);
}
