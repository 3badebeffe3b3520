/*
 * Template records plus a client whose methods each forward one RpcTemplates_ call through
 * IRpcCaller. There are two result shapes. RpcTemplateItem is the short entry from GetList, with a
 * Default flag. RpcTemplate is the fuller record from Get, GetDefault and GetCompleteList, with
 * group defaults, font settings and lock data. New and Put send a raw JsonElement instead of an
 * RpcTemplate.
 */
using Greyhound.Mcp.GreyhoundLib.Shared;

namespace Greyhound.Mcp.GreyhoundLib.Templates;

public sealed class RpcTemplateGroup
{
    public long? GroupRef { get; init; }
    public int? DefaultKinds { get; init; }
}

public sealed class RpcTemplateItem
{
    public long? ID { get; init; }
    public int? Kinds { get; init; }
    public bool? Default { get; init; }
    public string? Name { get; init; }
}

public sealed class RpcTemplate
{
    public long? ID { get; init; }
    public IReadOnlyList<RpcTemplateGroup>? Groups { get; init; }
    public int? Kinds { get; init; }
    public string? Name { get; init; }
    public string? FontName { get; init; }
    public int? FontSize { get; init; }
    public int? ParagraphSize { get; init; }
    public RpcLockData? LockData { get; init; }
}

/// <summary>
/// Six nullable doubles, sent whole as the options member of GetDefault; any left null are still
/// present in that object.
/// </summary>
public sealed class RpcTemplateOptions
{
    public double? Width { get; init; }
    public double? Height { get; init; }
    public double? MarginLeft { get; init; }
    public double? MarginTop { get; init; }
    public double? MarginRight { get; init; }
    public double? MarginBottom { get; init; }
}

public sealed class RpcTemplates(IRpcCaller caller)
{
    public Task<RpcResponse<RpcTemplate>> GetDefaultAsync(
        RpcTemplateOptions options,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<RpcTemplate>(
            "RpcTemplates_GetDefault", new { options }, cancellationToken);

    /// <summary>
    /// Both filters are optional and independent. With neither given, the argument object still
    /// carries groupRef and kind as null.
    /// </summary>
    public Task<RpcResponse<IReadOnlyList<RpcTemplateItem>>> GetListAsync(
        long? groupRef = null,
        int? kind = null,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<IReadOnlyList<RpcTemplateItem>>(
            "RpcTemplates_GetList",
            new { groupRef, kind },
            cancellationToken);

    /// <summary>
    /// Passes null for the arguments, unlike GetList, which always sends an object.
    /// </summary>
    public Task<RpcResponse<IReadOnlyList<RpcTemplate>>> GetCompleteListAsync(
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<IReadOnlyList<RpcTemplate>>(
            "RpcTemplates_GetCompleteList", null, cancellationToken);

    public Task<RpcResponse<RpcTemplate>> GetAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<RpcTemplate>(
            "RpcTemplates_Get", new { id }, cancellationToken);

    /// <summary>
    /// The result is typed as a nullable long; the other writes are typed as object?.
    /// </summary>
    public Task<RpcResponse<long?>> NewAsync(
        System.Text.Json.JsonElement template,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<long?>(
            "RpcTemplates_New", new { template }, cancellationToken);

    public Task<RpcResponse<object?>> PutAsync(
        System.Text.Json.JsonElement template,
        CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcTemplates_Put", new { template }, cancellationToken);

    /// <summary>
    /// Lock, Unlock and Delete share one shape: only the required id is sent, as member id.
    /// </summary>
    public Task<RpcResponse<object?>> LockAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcTemplates_Lock", new { id }, cancellationToken);

    public Task<RpcResponse<object?>> UnlockAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcTemplates_Unlock", new { id }, cancellationToken);

    public Task<RpcResponse<object?>> DeleteAsync(
        long id, CancellationToken cancellationToken = default) =>
        caller.CallAsync<object?>(
            "RpcTemplates_Delete", new { id }, cancellationToken);
}
