using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Server;

namespace Greyhound.Mcp.Services
{
    /// <summary>
    /// Provides a lock service.
    /// </summary>
    public sealed class LockService
    {
        /// <summary>
        /// Lock client.
        /// </summary>
        private readonly IItemLockClient lockClient;
        /// <summary>
        /// Tool access policy.
        /// </summary>
        private readonly ToolAccessPolicy policy;

        /// <summary>
        /// Instantiate a lock service.
        /// </summary>
        /// <param name="lockClient">Lock client.</param>
        /// <param name="policy">Tool access policy.</param>
        public LockService(IItemLockClient lockClient, ToolAccessPolicy policy)
        {
            this.lockClient = lockClient;
            this.policy = policy;
        }

        /// <summary>
        /// Lock one item.
        /// </summary>
        /// <param name="itemId">Item identifier.</param>
        /// <param name="cancellationToken">Operation cancellation token.</param>
        /// <returns>Mutation result.</returns>
        public Task<IReadOnlyDictionary<string, object>> LockItemAsync(long itemId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Execute("lock_item", itemId, (id, token) => BackendResponse.AsDictionaryAsync(lockClient.Item.LockAsync(id, token)), cancellationToken);
        }

        /// <summary>
        /// Unlock one item.
        /// </summary>
        /// <param name="itemId">Item identifier.</param>
        /// <param name="cancellationToken">Operation cancellation token.</param>
        /// <returns>Mutation result.</returns>
        public Task<IReadOnlyDictionary<string, object>> UnlockItemAsync(long itemId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Execute("unlock_item", itemId, (id, token) => BackendResponse.AsDictionaryAsync(lockClient.Item.UnlockAsync(id, token)), cancellationToken);
        }

        /// <summary>
        /// Execute the operation.
        /// </summary>
        /// <param name="tool">Tool name.</param>
        /// <param name="itemId">Item identifier.</param>
        /// <param name="endpoint">Backend endpoint.</param>
        /// <param name="cancellationToken">Operation cancellation token.</param>
        /// <returns>Mutation result.</returns>
        private Task<IReadOnlyDictionary<string, object>> Execute(string tool, long itemId, Func<long, CancellationToken, Task<IReadOnlyDictionary<string, object>>> endpoint, CancellationToken cancellationToken)
        {
            // The policy is checked before the id. A denied tool returns its denial result even
            // for an invalid id, and no backend call is made.
            var denied = ServiceExecutionRules.CheckPolicy(policy, tool, false);
            if (denied != null)
                return Task.FromResult<IReadOnlyDictionary<string, object>>(denied);
            // This method is not async, so a non-positive id throws at the call itself instead of
            // inside the returned task.
            if (itemId <= 0L)
                throw new ArgumentException("A positive item id is required.", nameof(itemId));
            return ExecuteCore();

            // Validation happens eagerly above. Everything from here runs inside the task, where
            // backend failures become result dictionaries.
            async Task<IReadOnlyDictionary<string, object>> ExecuteCore()
            {
                try
                {
                    var result = await endpoint(itemId, cancellationToken);
                    // The locked flag comes from the tool name and is true only for "lock_item".
                    // The names passed by the public methods must stay in step with this
                    // comparison.
                    return MutationResult.Success(result, new[] { itemId },
                        new KeyValuePair<string, object>("locked", tool == "lock_item"));
                }
                catch (Exception exception)
                {
                    // Every exception, cancellation included, is turned into an error result
                    // rather than rethrown.
                    return ServiceExecutionRules.ConvertException(tool, exception, "Review the GREYHOUND error message and retry when the item is available.");
                }
            }
        }
    }
}
