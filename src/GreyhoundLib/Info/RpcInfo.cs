/*
 * Wraps the server information calls through the injected IRpcCaller; each method forwards one
 * fixed method name, its arguments and the token, and returns the caller's task as is.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Greyhound.Mcp.GreyhoundLib.Shared;

namespace Greyhound.Mcp.GreyhoundLib.Info;

public sealed class RpcInfo
{
    private readonly IRpcCaller _caller;

    public RpcInfo(
        IRpcCaller caller
    )
    {
        _caller = caller;
    }

    public Task<RpcResponse<RpcServerInfo>> GetServerInfoAsync(
        bool? advancedFields = null,
        CancellationToken cancellationToken = default
    )
    {
        return _caller.CallAsync<RpcServerInfo>("RpcInfo_GetServerInfo", new
        {
            AdvancedFields = advancedFields
        }, cancellationToken);
    }

    public Task<RpcResponse<RpcServerSettings>> GetServerSettingsAsync(
        CancellationToken cancellationToken = default
    )
    {
        // This call takes no arguments, so null is passed as the argument object.
        return _caller.CallAsync<RpcServerSettings>("RpcInfo_GetServerSettings", null, cancellationToken);
    }

    public Task<RpcResponse<object>> PutTelemetryDataAsync(
        string product,
        IReadOnlyList<RpcTelemetryData> list,
        string? subProduct = null,
        string? productVariant = null,
        CancellationToken cancellationToken = default
    )
    {
        // Product and List are required parameters, while SubProduct and ProductVariant default to
        // null but are still set on the argument object, so the caller always receives all four
        // names.
        return _caller.CallAsync<object>("RpcInfo_PutTelemetryData", new
        {
            Product = product,
            List = list,
            SubProduct = subProduct,
            ProductVariant = productVariant
        }, cancellationToken);
    }
}
