using System;
using System.Collections.Generic;
using System.Linq;

namespace Greyhound.Mcp.Services
{
    /// <summary>
    /// License flags.
    /// </summary>
    [Flags]
    public enum McpLicense
    {
        /// <summary>
        /// No licence.
        /// </summary>
        None = 0,
        /// <summary>
        /// Read access.
        /// </summary>
        Read = 1,
        /// <summary>
        /// Write access.
        /// </summary>
        Write = 2,
        /// <summary>
        /// Configuration access.
        /// </summary>
        Config = 4
    }

    /// <summary>
    /// License helpers.
    /// </summary>
    public static class McpLicenses
    {
        /// <summary>
        /// Retrieve the feature name.
        /// </summary>
        /// <param name="license">Requested license.</param>
        /// <returns>License name.</returns>
        public static string FeatureName(McpLicense license)
        {
            // A single flag maps to its feature name. A combination lists each set flag, so Read |
            // Config gives "mcpread or mcpconfig". The recursion only passes single flags and
            // stops after one level. Bits outside the three flags are ignored.
            return license == McpLicense.Read ? "mcpread"
                : license == McpLicense.Write ? "mcpwrite"
                : license == McpLicense.Config ? "mcpconfig"
                : string.Join(" or ", new[] { McpLicense.Read, McpLicense.Write, McpLicense.Config }
                    .Where(flag => license.HasFlag(flag) && flag != McpLicense.None)
                    .Select(FeatureName));
        }

        /// <summary>
        /// Create the granted feature flags.
        /// </summary>
        /// <param name="features">Server features advertised by GREYHOUND.</param>
        /// <returns>Granted MCP licenses.</returns>
        public static McpLicense FromFeatures(IEnumerable<string> features)
        {
            var result = McpLicense.None;
            // A null feature list grants nothing.
            foreach (var feature in features ?? Array.Empty<string>())
            {
                foreach (var license in new[] { McpLicense.Read, McpLicense.Write, McpLicense.Config })
                {
                    // Matching trims and ignores case, so " MCPWrite " grants Write. Null entries
                    // match nothing.
                    if (string.Equals(feature?.Trim(), FeatureName(license), StringComparison.OrdinalIgnoreCase))
                        result |= license;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Comunicates the status of a required license.
    /// </summary>
    /// <param name="Granted">Granted license.</param>
    /// <param name="Error">Error message.</param>
    public sealed record LicenseStatus(McpLicense Granted, string? Error = null)
    {
        /// <summary>
        /// Check whether the given license is allowed.
        /// </summary>
        /// <param name="required">Required license.</param>
        /// <returns>True if allowed.</returns>
        public bool Allows(McpLicense required)
        {
            // Any overlap is enough: requiring Read | Write passes with only Read granted, which
            // matches the "or" wording of FeatureName. None is always allowed, even for a status
            // built from a failure.
            return required == McpLicense.None || (Granted & required) != 0;
        }
    }
}
