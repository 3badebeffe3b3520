// Stand-in for the groupware backend (not the real server): the HTTP app, its authentication and routes.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Greyhound.Backend;

/// <summary>
/// RPC is <c>POST /json/{method}</c> with the argument object as body; the answer is the bare
/// result, or a non-2xx status with {"error", "message"}. Every request needs a seeded user's
/// Bearer token or Basic credential ("greyhound-" + login, password); that user is the caller.
/// </summary>
public static class StandInApp
{
    /// <param name="seedPath">The seed file; by default seed.json beside the app.</param>
    public static WebApplication Create(string[] args, string? seedPath = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        var seed = JsonNode.Parse(File.ReadAllText(seedPath ?? System.IO.Path.Combine(AppContext.BaseDirectory, "seed.json")))!.AsObject();
        builder.Services.AddSingleton(new Store(seed));
        var app = builder.Build();
        app.MapPost("/json/{method}", async (string method, HttpContext context, Store store) =>
        {
            var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            return Answer(context, store, user =>
            {
                if (!RpcMethods.All.TryGetValue(method, out var handler))
                    throw new BackendError(404, "unknown_method", $"Unknown method {method}.");
                var arguments = string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body);
                return handler(new RpcCall(store, user, arguments as JsonObject ?? []));
            });
        });
        Downloads.Map(app);
        return app;
    }

    /// <summary>Runs one authenticated call under the store's lock and turns its result or error into the answer.</summary>
    public static IResult Answer(HttpContext context, Store store, Func<JsonObject, JsonNode?> call)
    {
        try
        {
            lock (store.Sync)
            {
                var user = Authenticate(store, context.Request.Headers.Authorization.ToString())
                    ?? throw new BackendError(401, "unauthorized", "Missing or invalid credentials.");
                return Results.Text((call(user) ?? JsonValue.Create<object?>(null))?.ToJsonString() ?? "null", "application/json");
            }
        }
        catch (Exception exception) when (exception is BackendError or JsonException or InvalidOperationException or FormatException)
        {
            var error = exception as BackendError ?? BackendError.BadRequest(exception.Message);
            return Results.Json(new { error = error.Code, message = error.Message }, statusCode: error.Status);
        }
    }

    private static JsonObject? Authenticate(Store store, string header)
    {
        if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            var token = header["Bearer ".Length..].Trim();
            return store.Table("Users").Values.FirstOrDefault(user => token.Length > 0 && user["Token"]?.ToString() == token);
        }
        if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
        string credential;
        try { credential = Encoding.UTF8.GetString(Convert.FromBase64String(header["Basic ".Length..].Trim())); }
        catch (FormatException) { return null; }
        var separator = credential.IndexOf(':');
        if (separator < 0 || !credential.StartsWith("greyhound-", StringComparison.Ordinal)) return null;
        var login = credential["greyhound-".Length..separator];
        var password = credential[(separator + 1)..];
        return store.Table("Users").Values.FirstOrDefault(user =>
            string.Equals(user["Username"]?.ToString(), login, StringComparison.OrdinalIgnoreCase) && user["Password"]?.ToString() == password);
    }
}
