using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Configuration;
using Microsoft.Extensions.Logging;

namespace Greyhound.Mcp.Services
{
    /// <summary>
    /// Cache license information gathered from GREYHOUND.
    /// </summary>
    public sealed class LicenseCache
    {
        /// <summary>
        /// Synchronization object.
        /// </summary>
        private readonly Lock gate = new Lock();
        /// <summary>
        /// Cached license.
        /// </summary>
        private McpLicense license = McpLicense.None;
        /// <summary>
        /// Expiration date.
        /// </summary>
        private DateTimeOffset expiresAt = DateTimeOffset.MinValue;

        /// <summary>
        /// Attempt to get the cached license.
        /// </summary>
        /// <param name="cached">Retrieved license.</param>
        /// <returns>True when the license has been found.</returns>
        public bool TryGet(out McpLicense cached)
        {
            // Both fields are read under one lock, so a caller never pairs a new license with an
            // old expiry or the reverse.
            lock (gate)
            {
                cached = license;
                // The license is handed out even when stale, and only the return value says
                // whether it may be used. Before the first Set, expiresAt is MinValue, so this
                // returns false with None.
                return expiresAt > DateTimeOffset.UtcNow;
            }
        }

        /// <summary>
        /// Set the license.
        /// </summary>
        /// <param name="value">New value.</param>
        /// <param name="ttl">Expiration time.</param>
        public void Set(McpLicense value, TimeSpan ttl)
        {
            lock (gate)
            {
                license = value;
                // A zero or negative ttl leaves the entry stale at once. A ttl that pushes past
                // DateTimeOffset.MaxValue throws.
                expiresAt = DateTimeOffset.UtcNow.Add(ttl);
            }
        }
    }

    /// <summary>
    /// Provides a license service.
    /// </summary>
    public sealed partial class LicenseService
    {
        /// <summary>
        /// GREYHOUND client.
        /// </summary>
        private readonly ILookupClient client;
        /// <summary>
        /// License cache.
        /// </summary>
        private readonly LicenseCache cache;
        /// <summary>
        /// Options.
        /// </summary>
        private readonly GreyhoundOptions options;
        /// <summary>
        /// Log infrastructure.
        /// </summary>
        private readonly ILogger<LicenseService> logger;

        /// <summary>
        /// Instantiate the license service.
        /// </summary>
        /// <param name="client">Lookup client.</param>
        /// <param name="cache">License cache.</param>
        /// <param name="options">GREYHOUND configuration.</param>
        /// <param name="logger">Logger infrastructure.</param>
        public LicenseService(ILookupClient client, LicenseCache cache,
                              GreyhoundOptions options, ILogger<LicenseService> logger)
        {
            this.client = client;
            this.cache = cache;
            this.options = options;
            this.logger = logger;
        }

        /// <summary>
        /// Provide the license status.
        /// </summary>
        /// <returns>License status.</returns>
        public async Task<LicenseStatus> GetStatusAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            McpLicense license;
            if (cache.TryGet(out license))
                return new LicenseStatus(license);

            // When the token is cancelled, the exception passes the filter below and reaches the
            // caller instead of becoming a status.
            try
            {
                var info = await client.Info.GetServerInfoAsync(true, cancellationToken);
                // A missing Value or Features list yields None, and that None is cached like any
                // granted set.
                license = McpLicenses.FromFeatures(info.Value?.Features);
                // The catalog cache setting is also the license lifetime. For example, 300 reuses
                // the license for five minutes, and 0 refetches on every call.
                cache.Set(license, TimeSpan.FromSeconds(options.CatalogCacheSeconds));
                return new LicenseStatus(license);
            }
            catch (Exception exception) when (!cancellationToken.IsCancellationRequested)
            {
                // Do not poison the cache with a transient error; retrying on the next licensed operation is acceptable.
                LogLicenseCheckFailed(logger, exception);
                // With None granted, Allows rejects every license except None. Error carries the
                // server's message.
                return new LicenseStatus(McpLicense.None, exception.Message);
            }
        }
        /// <summary>
        /// Log a license check failure.
        /// </summary>
        /// <param name="logger">Logger infrastructure.</param>
        /// <param name="exception">Reported exception.</param>
        [LoggerMessage(Level = LogLevel.Warning, Message = "GREYHOUND MCP license could not be read from the server info.")]
        private static partial void LogLicenseCheckFailed(ILogger logger, Exception exception);
    }
}
