using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace Greyhound.Mcp.Enrichment;

/// <summary>
/// Per-user reference-vocabulary snapshots, keyed by a digest of the user's credential.
/// Expiry is enforced at read time; when the cache is full, the entry expiring first is evicted
/// before a new one is stored.
/// </summary>
public sealed class CatalogCache
{
    /// <summary>
    /// Each Set removes at most one entry.
    /// </summary>
    private const int MaxEntries = 512;
    private readonly ConcurrentDictionary<string, Entry> entries = new(StringComparer.Ordinal);

    /// <summary>The cache key: a SHA-256 digest of the raw credential text, never the credential itself.</summary>
    public static string KeyFor(string credential) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(credential)));

    /// <summary>
    /// snapshot is non-null exactly when this returns true.
    /// </summary>
    public bool TryGet(string cacheKey, out ReferenceCatalogAccessor? snapshot)
    {
        if (!entries.TryGetValue(cacheKey, out var entry))
        {
            snapshot = null;
            return false;
        }
        // Expiry is checked only on read or eviction. Equality counts as expired, so a zero or
        // negative ttl is never served.
        if (entry.ExpiresAt <= DateTimeOffset.UtcNow)
        {
            entries.TryRemove(cacheKey, out _);
            snapshot = null;
            return false;
        }
        snapshot = entry.Snapshot;
        return true;
    }

    public void Set(string cacheKey, ReferenceCatalogAccessor snapshot, TimeSpan ttl)
    {
        // A Set on an existing key also evicts when the cache is full. For example, with 512
        // entries, Set leaves 512.
        if (entries.Count >= MaxEntries)
        {
            EvictEarliestExpiringEntry();
        }
        var expiresAt = DateTimeOffset.UtcNow.Add(ttl);
        entries[cacheKey] = new Entry(snapshot, expiresAt);
    }

    public void Evict(string cacheKey) => entries.TryRemove(cacheKey, out _);

    private void EvictEarliestExpiringEntry()
    {
        // This sorts a snapshot of up to 512 entries. The earliest entry may already be expired.
        var earliest = entries.OrderBy(pair => pair.Value.ExpiresAt).Select(pair => pair.Key).FirstOrDefault();
        if (earliest is not null)
        {
            // Lost races are harmless: another writer already made room.
            entries.TryRemove(earliest, out _);
        }
    }

    private sealed record Entry(ReferenceCatalogAccessor Snapshot, DateTimeOffset ExpiresAt);
}
