/*
 * Builds one fixed Authorization value at construction: a backend token wins, otherwise username
 * and password form a Basic credential, otherwise it stays null.
 */
using Greyhound.Mcp.Configuration;
using System.Text;

namespace Greyhound.Mcp.Client;

public sealed class StaticBackendCredentialAccessor : IBackendCredentialAccessor
{
    public StaticBackendCredentialAccessor(GreyhoundOptions options)
    {
        if (!string.IsNullOrWhiteSpace(options.BackendToken))
        {
            AuthorizationHeaderValue = "Bearer " + options.BackendToken;
            return;
        }

        // An empty password is accepted, since only null skips Basic. For user "ann" and password
        // "pw" the encoded text is "greyhound-ann:pw".
        if (!string.IsNullOrWhiteSpace(options.Username) && options.Password is not null)
        {
            var raw = "greyhound-" + options.Username + ":" + options.Password;
            AuthorizationHeaderValue = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(raw));
        }
    }

    public string? AuthorizationHeaderValue { get; }
}
