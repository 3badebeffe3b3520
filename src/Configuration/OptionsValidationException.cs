/*
 * Marks a rejected setting; BindAddressParser throws it for an invalid bind address.
 */
namespace Greyhound.Mcp.Configuration;

public sealed class OptionsValidationException(string message) : InvalidOperationException(message);
