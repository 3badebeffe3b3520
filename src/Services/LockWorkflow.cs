using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Greyhound.Mcp.Client;
using Greyhound.Mcp.GreyhoundLib.Items;

namespace Greyhound.Mcp.Services
{
    /// <summary>
    /// Lock one item or a validated duplicate-free set of items around a mutation.
    /// </summary>
    public sealed class LockWorkflow
    {
        /// <summary>
        /// Item lock client.
        /// </summary>
        private readonly IItemLockClient lockClient;

        /// <summary>
        /// Instantiate a lock workflow.
        /// </summary>
        /// <param name="lockClient">Item lock client.</param>
        public LockWorkflow(IItemLockClient lockClient)
        {
            this.lockClient = lockClient;
        }

        /// <summary>
        /// Acquire locks, run an operation, and release the same lock set in a finally block.
        /// </summary>
        /// <param name="itemIds">Positive, duplicate-free item identifiers.</param>
        /// <param name="singleOperation">Operation for a single lock.</param>
        /// <param name="batch">Operation for multiple locks.</param>
        /// <param name="cancellationToken">Operation cancellation token.</param>
        /// <returns>Operation result.</returns>
        public async Task<IReadOnlyDictionary<string, object>> ExecuteAsync(
            IReadOnlyList<long> itemIds,
            Func<long, Task<IReadOnlyDictionary<string, object>>> singleOperation,
            Func<IReadOnlyList<long>, Task<IReadOnlyDictionary<string, object>>> batch,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // All validation runs before any lock is taken, so bad input never leaves items
            // locked.
            ServiceExecutionRules.RequirePositiveItemIds(itemIds);
            // For example, [4, 7, 4] is rejected rather than locking item 4 twice.
            if (itemIds.Distinct().Count() != itemIds.Count)
                throw new ArgumentException("Duplicate item ids are not supported.", nameof(itemIds));
            // One id uses the single-item endpoints, and any other count uses the list endpoints.
            if (itemIds.Count == 1)
            {
                // The lock is taken outside the try. If locking fails, neither the operation nor
                // an unlock runs.
                await BackendResponse.AsDictionaryAsync(lockClient.Item.LockAsync(itemIds[0], cancellationToken));
                try
                {
                    // The operation receives no cancellation token; only the lock call does.
                    return await singleOperation(itemIds[0]);
                }
                finally
                {
                    // The unlock runs even when the operation throws. An unlock failure here
                    // replaces the operation's result or exception.
                    await BackendResponse.AsDictionaryAsync(lockClient.Item.UnlockAsync(itemIds[0], CancellationToken.None));
                }
            }
            await BackendResponse.AsDictionaryAsync(lockClient.Item.LockListAsync(itemIds, cancellationToken));
            try
            {
                return await batch(itemIds);
            }
            finally
            {
                // Releases exactly the list that was locked.
                await BackendResponse.AsDictionaryAsync(lockClient.Item.UnlockListAsync(itemIds, CancellationToken.None));
            }
        }
    }
}
