namespace Greyhound.Mcp.Services;

/// <summary>
/// Wraps mutations on master-data entities in a lock and an unlock of the record.
/// </summary>
public sealed class MasterDataLock(
    Func<long, CancellationToken, Task> lockAsync,
    Func<long, CancellationToken, Task> unlockAsync)
{
    /// <summary>
    /// Locks, applies <paramref name="edit"/>, unlocks. If the edit fails, the record is unlocked
    /// before the failure propagates; the unlock result is ignored there because the original
    /// failure is what the caller must see.
    /// </summary>
    public async Task<string?> EditAsync(long id, Func<Task> edit)
    {
        // The lock is taken outside the try. If locking fails, the edit never runs, no unlock is
        // attempted and the exception propagates.
        await lockAsync(id, CancellationToken.None);
        try
        {
            await edit();
        }
        catch
        {
            // Best-effort unlock, so the edit's exception is what surfaces.
            await TryUnlockAsync(id);
            throw;
        }

        // The edit is already stored at this point, so an unlock failure is reported rather than
        // thrown. Null means saved and unlocked.
        try
        {
            await unlockAsync(id, CancellationToken.None);
            return null;
        }
        catch (Exception unlockFailure)
        {
            return $"Die Änderung wurde gespeichert, aber das Entsperren von {id} ist fehlgeschlagen: {unlockFailure.Message}";
        }
    }

    /// <summary>
    /// Locks, deletes, and unlocks whether the deletion succeeded or not; a failing unlock is ignored.
    /// </summary>
    public async Task DeleteAsync(long id, Func<Task> delete)
    {
        // If locking fails, the delete does not run and nothing is unlocked.
        await lockAsync(id, CancellationToken.None);
        try
        {
            await delete();
        }
        finally
        {
            // Runs after both success and failure of the delete. Unlock errors are swallowed, so a
            // delete exception is never replaced.
            await TryUnlockAsync(id);
        }
    }

    private async Task TryUnlockAsync(long id)
    {
        try
        {
            await unlockAsync(id, CancellationToken.None);
        }
        catch
        {
            // Unlock failures are deliberately ignored here.
        }
    }
}
