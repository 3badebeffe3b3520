// Stand-in for the groupware backend (not the real server): the in-memory store every RPC method works on.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Greyhound.Backend;

/// <summary>
/// Tables of JSON objects keyed by ID, kept as written. Callers hold <see cref="Sync"/> for a whole
/// call, so each call sees and leaves a consistent store.
/// </summary>
public sealed class Store
{
    private readonly Dictionary<string, SortedDictionary<long, JsonObject>> tables = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<(string Table, long Id), (long Owner, int Count)> locks = [];
    private long lastId;

    public object Sync { get; } = new();
    public JsonObject Settings { get; }
    public List<JsonObject> Telemetry { get; } = [];

    /// <summary>Loads the seed: Settings, then one table per other top-level array (Users, Categories, Items, ...).</summary>
    public Store(JsonObject seed)
    {
        Settings = seed["Settings"]?.DeepClone() as JsonObject ?? [];
        foreach (var (name, rows) in seed)
        {
            if (rows is not JsonArray array) continue;
            foreach (var row in array.OfType<JsonObject>())
                Table(name)[(long)row["ID"]!] = (JsonObject)row.DeepClone();
        }
        lastId = tables.Values.SelectMany(table => table.Keys).Append(1000).Max();
    }

    public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    public SortedDictionary<long, JsonObject> Table(string name) =>
        tables.TryGetValue(name, out var table) ? table : tables[name] = [];

    public long NewId() => ++lastId;

    public JsonObject Get(string table, long id, string what) =>
        Table(table).TryGetValue(id, out var row) ? row : throw BackendError.NotFound(what, id);

    /// <summary>A reference is a number or numeric text; null means none; anything else is a 400.</summary>
    public static long? Reference(JsonNode? value, string name)
    {
        if (value is null) return null;
        if (value is JsonValue number && number.GetValueKind() == JsonValueKind.Number && long.TryParse(number.ToJsonString(), out var id)) return id;
        if (value is JsonValue text && text.GetValueKind() == JsonValueKind.String && long.TryParse(text.GetValue<string>(), out id)) return id;
        throw BackendError.BadRequest($"{name} must be a numeric reference, not {value.ToJsonString()}.");
    }

    /// <summary>The names from the root down to this entry, joined by " > ".</summary>
    public string Path(string table, JsonObject row)
    {
        var names = new List<string>();
        for (JsonObject? current = row; current is not null;)
        {
            names.Insert(0, current["Name"]?.ToString() ?? "");
            var parent = Reference(current["ParentRef"], "ParentRef") ?? 0;
            current = parent > 0 ? Table(table).GetValueOrDefault(parent) : null;
        }
        return string.Join(" > ", names);
    }

    public JsonObject User(long id) => Get("Users", id, "User");

    /// <summary>A user as lists show it: without the stand-in's own credentials.</summary>
    public static JsonObject PublicUser(JsonObject user)
    {
        var copy = (JsonObject)user.DeepClone();
        copy.Remove("Password");
        copy.Remove("Token");
        return copy;
    }

    /// <summary>Takes the lock for the user; another user's lock is a 409, the owner's locks nest (each one counts up).</summary>
    public void Lock(string table, long id, long userId, string what)
    {
        Get(table, id, what);
        RequireUnlockedFor(table, id, userId, what);
        var key = (table.ToLowerInvariant(), id);
        locks[key] = (userId, (locks.TryGetValue(key, out var held) ? held.Count : 0) + 1);
    }

    /// <summary>Counts the owner's lock down, free at zero; an unlocked entity stays unlocked. Another user's lock is a 409.</summary>
    public void Unlock(string table, long id, long userId, string what)
    {
        RequireUnlockedFor(table, id, userId, what);
        var key = (table.ToLowerInvariant(), id);
        if (locks.TryGetValue(key, out var held) && held.Count > 1) locks[key] = (held.Owner, held.Count - 1);
        else locks.Remove(key);
    }

    /// <summary>A write is refused while another user holds the lock.</summary>
    public void RequireUnlockedFor(string table, long id, long userId, string what)
    {
        if (locks.TryGetValue((table.ToLowerInvariant(), id), out var held) && held.Owner != userId)
            throw BackendError.Conflict($"{what} {id} is locked by {User(held.Owner)["Username"]}.");
    }

    public JsonObject LockData(string table, long id) =>
        locks.TryGetValue((table.ToLowerInvariant(), id), out var held)
            ? new JsonObject { ["LockState"] = 1, ["UserRef"] = held.Owner, ["UserName"] = User(held.Owner)["Username"]?.DeepClone() }
            : new JsonObject { ["LockState"] = 0, ["UserRef"] = 0, ["UserName"] = null };

    public void Forget(string table, long id)
    {
        Table(table).Remove(id);
        locks.Remove((table.ToLowerInvariant(), id));
    }
}
