// Stand-in for the groupware backend (not the real server): the RPC call, its errors and the method table.
using System.Reflection;
using System.Text.Json.Nodes;

namespace Greyhound.Backend;

/// <summary>A backend failure: answered with its status and {"error", "message"}.</summary>
public sealed class BackendError(int status, string code, string message) : Exception(message)
{
    public int Status { get; } = status;
    public string Code { get; } = code;

    public static BackendError BadRequest(string message) => new(400, "bad_request", message);
    public static BackendError NotFound(string what, long id) => new(404, "not_found", $"{what} {id} does not exist.");
    public static BackendError Conflict(string message) => new(409, "conflict", message);
}

/// <summary>Marks a static method <c>JsonNode? M(RpcCall call)</c> as the handler of one RPC method.</summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public sealed class RpcAttribute(string method) : Attribute
{
    public string Method { get; } = method;
}

/// <summary>One RPC call: its arguments (names matched case-insensitively, null and absent alike), the store and the caller.</summary>
public sealed class RpcCall(Store store, JsonObject user, JsonObject arguments)
{
    public Store Store { get; } = store;
    public JsonObject User { get; } = user;
    public long UserId => (long)User["ID"]!;

    public JsonNode? Arg(string name) =>
        arguments.FirstOrDefault(pair => string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

    public string? Text(string name) => Arg(name) is JsonValue value ? value.ToString() : null;

    public bool Flag(string name) => Arg(name) is JsonValue value && value.TryGetValue<bool>(out var flag) && flag;

    /// <summary>A number, or a numeric string; anything else is a 400.</summary>
    public long? Long(string name) => Store.Reference(Arg(name), name);

    public long Id(string name = "ID") => Long(name) ?? throw BackendError.BadRequest($"{name} is required.");

    public IEnumerable<long> Ids(string name = "IDs") =>
        (Arg(name) as JsonArray ?? throw BackendError.BadRequest($"{name} is required.")).Select(id => Store.Reference(id, name) ?? 0);

    /// <summary>A copy of an object argument, so the store never shares nodes with the request.</summary>
    public JsonObject Object(string name) =>
        Arg(name)?.DeepClone() as JsonObject ?? throw BackendError.BadRequest($"{name} must be an object.");
}

/// <summary>Every RPC method this stand-in answers, found by their [Rpc] attributes.</summary>
public static class RpcMethods
{
    public static readonly IReadOnlyDictionary<string, Func<RpcCall, JsonNode?>> All = typeof(RpcMethods).Assembly.GetTypes()
        .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
        .SelectMany(method => method.GetCustomAttributes<RpcAttribute>().Select(attribute => (attribute.Method, Handler: method.CreateDelegate<Func<RpcCall, JsonNode?>>())))
        .Concat(MasterData.Methods())
        .ToDictionary(entry => entry.Method, entry => entry.Handler, StringComparer.OrdinalIgnoreCase);
}
