/*
 * Builds the tool contract table once, by reflection over this assembly. Every method carrying
 * McpServerTool on a type marked McpServerToolType becomes a ToolContract; its flags come from
 * ToolPolicy, and its license comes from RequiresLicense or a computed default. Contracts and the
 * ordinal-keyed ByName dictionary back every lookup. Unknown names read as neither mutation nor
 * send, with license None. Visible drops mutating tools in ReadOnly mode, and ToolContract exposes
 * its flags as MCP annotations.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Greyhound.Mcp.Configuration;
using Greyhound.Mcp.Services;
using Greyhound.Mcp.Tools;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace Greyhound.Mcp.Server;

public sealed record ToolContract(
    string Name,
    bool Mutation,
    bool Send,
    McpLicense License,
    bool Destructive)
{
    /// <summary>
    /// Returns a new annotation object on every read. ReadOnlyHint is the inverse of Mutation, and
    /// OpenWorldHint follows Send.
    /// </summary>
    public ToolAnnotations Annotations => new()
    {
        ReadOnlyHint = !Mutation,
        DestructiveHint = Destructive,
        OpenWorldHint = Send,
    };
}

/// <summary>
///     Single source of truth for the set of GREYHOUND MCP tools and their
///     contract attributes.
///     Tools flagged as Send form the opt-in send group (GREYHOUND_ALLOW_SEND).
/// </summary>
public static class ToolRegistry
{
    /// <summary>
    /// Declared before ByName because static initializers run in textual order and ByName reads
    /// Contracts.
    /// </summary>
    public static readonly IReadOnlyList<ToolContract> Contracts = BuildContracts();

    /// <summary>
    /// ToDictionary throws on duplicate keys, so two tools resolving to the same name make the type
    /// initializer fail.
    /// </summary>
    private static readonly Dictionary<string, ToolContract> ByName = Contracts
        .ToDictionary(contract => contract.Name, StringComparer.Ordinal);

    private static ToolContract[] BuildContracts()
    {
        return typeof(ToolRegistry).Assembly
            .GetTypes()
            .Where(type => type.GetCustomAttribute<McpServerToolTypeAttribute>() is not null)
            .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            .Select(method => (Method: method, Attribute: method.GetCustomAttribute<McpServerToolAttribute>()))
            .Where(entry => entry.Attribute is not null)
            .Select(entry =>
            {
                var policy = entry.Method.GetCustomAttribute<ToolPolicyAttribute>();
                var mutation = policy?.Mutation ?? false;
                // The attribute's Name takes precedence; without it, the C# method name becomes
                // the tool name.
                var name = entry.Attribute!.Name ?? entry.Method.Name;
                var send = policy?.Send ?? false;
                // An explicit RequiresLicense value replaces the computed default entirely.
                // Without one, a mutation whose policy sets Config, for example, gets Write |
                // Config.
                var requiredLicense = entry.Method.GetCustomAttribute<RequiresLicenseAttribute>();
                // Without an explicit attribute, mutations need Write and others Read,
                // plus Config when the policy sets it; a non-mutating config tool needs Read |
                // Config.
                var license = requiredLicense is null
                    ? (mutation ? McpLicense.Write : McpLicense.Read) |
                      (policy?.Config == true ? McpLicense.Config : McpLicense.None)
                    : requiredLicense.License;

                return new ToolContract(name, mutation, send, license, policy?.Destructive ?? false);
            })
            .ToArray();
    }

    /// <summary>Contracts visible for discovery under the operating mode.</summary>
    public static IReadOnlyList<ToolContract> Visible(GreyhoundOptions options)
    {
        // Every mode other than ReadOnly exposes all contracts by returning the shared list
        // itself.
        if (options.Mode != OperatingMode.ReadOnly)
        {
            return Contracts;
        }

        return Contracts
            .Where(contract => !contract.Mutation)
            .ToArray();
    }

    public static bool IsKnown(string name)
    {
        return ByName.ContainsKey(name);
    }

    public static bool TryGetContract(string name, [NotNullWhen(true)] out ToolContract? contract)
    {
        return ByName.TryGetValue(name, out contract);
    }

    public static bool IsMutation(string name)
    {
        return ByName.TryGetValue(name, out var contract) && contract.Mutation;
    }

    public static bool IsSend(string name)
    {
        return ByName.TryGetValue(name, out var contract) && contract.Send;
    }

    public static McpLicense RequiredLicense(string name)
    {
        // None for unknown names is what lets ToolArgumentGuard's Config check pass them through.
        return ByName.TryGetValue(name, out var contract) ? contract.License : McpLicense.None;
    }
}
