/*
 * Validates GreyhoundOptions and throws OptionsValidationException at the first rule broken. The
 * host must be an absolute http or https URL. HTTP transport needs a bind address that goes
 * through the parser, plus paired TLS files unless insecure HTTP is allowed. Any other transport
 * needs backend credentials.
 */
namespace Greyhound.Mcp.Configuration;

public static class OptionsValidator
{
    public static void Validate(GreyhoundOptions options)
    {
        if (string.IsNullOrWhiteSpace(options.Host))
            throw new OptionsValidationException("GREYHOUND_HOST is required.");
        // Uri.Scheme comes back lowercase, so an upper-case HTTPS scheme passes, while ftp or a
        // relative path fails.
        if (!Uri.TryCreate(options.Host, UriKind.Absolute, out var host)
            || host.Scheme is not ("http" or "https"))
            throw new OptionsValidationException(
                "GREYHOUND_HOST must be an absolute HTTP(S) URL.");
        if (options.Transport == ServerTransport.Http)
        {
            BindAddressParser.Parse(options.BindAddress);
            var certificate = !string.IsNullOrWhiteSpace(options.TlsCertificatePath);
            var key = !string.IsNullOrWhiteSpace(options.TlsKeyPath);
            // Only one of the two paths set is rejected; both set or neither set go on.
            if (certificate != key)
                throw new OptionsValidationException(
                    "TLS certificate and key must be configured together.");
            // The paths are paired by this point, so checking certificate alone covers both. With
            // AllowInsecureHttp true, neither paths nor files are checked.
            if (!options.AllowInsecureHttp
                && (!certificate || !File.Exists(options.TlsCertificatePath)
                    || !File.Exists(options.TlsKeyPath)))
                throw new OptionsValidationException(
                    "Hosted mode requires valid TLS certificate/key files, "
                    + "or an explicit insecure exception.");
        }
        else if (!options.HasBackendCredentials)
        {
            throw new OptionsValidationException(
                "Backend authentication is required: GREYHOUND_TOKEN or "
                + "username/password.");
        }
    }
}
