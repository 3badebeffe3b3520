// Stand-in for the groupware backend (not the real server): server info and settings, telemetry, users.
using System.Text.Json.Nodes;

namespace Greyhound.Backend;

public static class InfoMethods
{
    private static readonly long OnlineSince = Store.Now();

    /// <summary>
    /// The stand-in also stands for the licence server, so its Features never hold mcpread,
    /// mcpwrite or mcpconfig: no seed or setting changes that.
    /// </summary>
    [Rpc("RpcInfo_GetServerInfo")]
    private static JsonNode GetServerInfo(RpcCall call) => new JsonObject
    {
        ["Version"] = "stand-in",
        ["Hostname"] = Environment.MachineName,
        ["Edition"] = 0,
        ["PublicHost"] = null,
        ["PublicUrl"] = null,
        ["OnlineSince"] = OnlineSince,
        ["ServerTime"] = Store.Now(),
        ["ServerTimeZone"] = "UTC",
        ["Features"] = new JsonArray("simplerpc"),
    };

    [Rpc("RpcInfo_GetServerSettings")]
    private static JsonNode GetServerSettings(RpcCall call) => call.Store.Settings.DeepClone();

    [Rpc("RpcInfo_PutTelemetryData")]
    private static JsonNode? PutTelemetryData(RpcCall call)
    {
        foreach (var row in call.Arg("List") as JsonArray ?? throw BackendError.BadRequest("List is required."))
            call.Store.Telemetry.Add(new JsonObject
            {
                ["Product"] = call.Text("Product"),
                ["SubProduct"] = call.Text("SubProduct"),
                ["UserRef"] = call.UserId,
                ["Row"] = row?.DeepClone(),
            });
        return null;
    }

    [Rpc("RpcUsers_GetList")]
    private static JsonNode GetUsers(RpcCall call) =>
        new JsonArray([.. call.Store.Table("Users").Values.Select(Store.PublicUser)]);

    [Rpc("RpcUsers_GetUserInfo")]
    private static JsonNode GetUserInfo(RpcCall call)
    {
        var user = Store.PublicUser(call.User);
        user["SystemRights"] ??= new JsonArray();
        user["PersonalRights"] ??= new JsonArray();
        return user;
    }
}
