/*
 * Turns the bind-address setting into an IPAddress for the listener. Blank input gives null, which
 * Describe reports as all interfaces. "localhost" maps to the IPv4 loopback. Any other text must
 * be a literal address, or an OptionsValidationException is thrown.
 */
using System.Net;

namespace Greyhound.Mcp.Configuration;

public static class BindAddressParser
{
    /// <summary>
    /// Resolves a literal bind address. Returns null when empty; throws for
    /// anything that is not a literal.
    /// </summary>
    public static IPAddress? Parse(string? value)
    {
        if (String.IsNullOrWhiteSpace(value))
        {
            return null;
        }
        var text = value.Trim();
        if (String.Equals(text, "localhost", StringComparison.OrdinalIgnoreCase))
        {
            return IPAddress.Loopback;
        }
        // Requiring a dot or colon stops bare numbers such as "80" from being accepted, since
        // IPAddress.TryParse would otherwise read them as an IPv4 address.
        if ((text.Contains('.', StringComparison.Ordinal) ||
             text.Contains(':', StringComparison.Ordinal)) &&
            IPAddress.TryParse(text, out var parsed))
        {
            return parsed;
        }
        throw new OptionsValidationException(
            $"GREYHOUND_MCP_BIND_ADDRESS '{value}' is not valid. Use an IPv4/IPv6 address, "
            + "'localhost', '0.0.0.0' or '::'.");
    }

    public static string Describe(IPAddress? address) =>
        address is null ? "all interfaces" : address.ToString();
}
