using Greyhound.Mcp.Client;
using Greyhound.Mcp.Server;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Transport-neutral orchestration for item task/case numbers. The backend only applies a number while the item being
/// updated is locked, so this composes a lock → <c>SetNumber</c> → unlock sequence for each affected item.
/// </summary>
public sealed class ItemNumberService
{
  private readonly IItemNumberClient _numbers;
  private readonly IItemLockClient _locks;
  private readonly ToolAccessPolicy _policy;

  public ItemNumberService(
    IItemNumberClient numberClient,
    IItemLockClient lockClient,
    ToolAccessPolicy policy)
  {
    _numbers = numberClient;
    _locks = lockClient;
    _policy = policy;
  }

  /// <summary>
  /// Assigns a task/case/group number to one or more items, locking each item for the duration of the call.
  /// </summary>
  public async Task<IReadOnlyDictionary<string, object?>> SetItemTaskNumberAsync(
    IReadOnlyList<long> itemIds,
    string number,
    bool allItemsInThread,
    string? remark = null,
    CancellationToken cancellationToken = default)
  {
    ServiceExecutionRules.RequirePositiveItemIds(itemIds);
    ServiceExecutionRules.RequireNonEmpty(number, nameof(number));

    // A non-null result is the policy's refusal and is returned as the tool result. Validation
    // runs first, so bad arguments are rejected even for a denied tool.
    var denied = ServiceExecutionRules.CheckPolicy(_policy, "set_item_task_number", false);
    if (denied is not null)
    {
      return denied;
    }

    // The trimmed number is both sent and echoed back, so the caller sees the value that was sent.
    var normalizedNumber = number.Trim();
    if (itemIds.Count == 1)
    {
      // The lock is taken outside the try, so a failed lock skips the unlock. Once the lock is
      // held, the finally releases it even when SetNumber throws.
      await BackendResponse.AsDictionaryAsync(_locks.Item.LockAsync(itemIds[0], cancellationToken));
      try
      {
        await BackendResponse.AsDictionaryAsync(_numbers.Item.SetNumberAsync(itemIds[0], normalizedNumber, allItemsInThread, remark, cancellationToken));
      }
      finally
      {
        await BackendResponse.AsDictionaryAsync(_locks.Item.UnlockAsync(itemIds[0], CancellationToken.None));
      }
    }
    else
    {
      // Several items go through the list endpoints as one lock call, one update call and one
      // unlock call.
      await BackendResponse.AsDictionaryAsync(_locks.Item.LockListAsync(itemIds, cancellationToken));
      try
      {
        await BackendResponse.AsDictionaryAsync(_numbers.Item.SetNumberListAsync(itemIds, normalizedNumber, allItemsInThread, remark, cancellationToken));
      }
      finally
      {
        await BackendResponse.AsDictionaryAsync(_locks.Item.UnlockListAsync(itemIds, CancellationToken.None));
      }
    }

    return new Dictionary<string, object?>
    {
      ["ok"] = true,
      ["item_ids"] = itemIds,
      ["number"] = normalizedNumber,
      ["all_items_in_thread"] = allItemsInThread
    };
  }
}
