using System.Text.Json;
using Greyhound.Mcp.GreyhoundLib.Templates;
using Greyhound.Mcp.Server;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Resolves a template sent as a name to the ID the GREYHOUND API accepts.
/// </summary>
public sealed class TemplateNameResolver
{
    private readonly RpcTemplates _templates;

    public TemplateNameResolver(RpcTemplates templates)
    {
        _templates = templates;
    }

    /// <summary>
    /// Resolution of a template sent as a name. A name is never sent to the
    /// backend — it is compared with the loaded options of the target group on
    /// an exact, case-sensitive basis, and only the matching ID is forwarded.
    /// </summary>
    public async Task<TemplateResolution> ResolveAsync(string tool, object? template, long groupId, int kind, CancellationToken cancellationToken)
    {
        var normalized = BackendItemPayload.NormalizeTemplate(template);
        // A JSON string and a plain string both count as a name. Any other value, such as a
        // numeric ID, yields a null name and is passed through below unchanged.
        var name = normalized is JsonElement element && element.ValueKind == JsonValueKind.String
            ? element.GetString()
            : normalized as string;

        // An empty value always means "omitted", so it is never sent as a name.
        if (string.IsNullOrWhiteSpace(name))
        {
            // The normalized value goes back as it came, so IDs and non-string values are never
            // looked up.
            return new TemplateResolution(normalized, null);
        }

        // A group ID of zero or less cannot be listed, so the name is refused without calling the
        // backend.
        if (groupId <= 0)
        {
            return new TemplateResolution(null, UnknownGroup(tool, name));
        }

        var options = await AvailableAsync(groupId, kind, cancellationToken);
        // The comparison is ordinal, so "Invoice" and "invoice" differ. Two options with the same
        // name give an ambiguity error rather than the first one.
        var matches = options.Where(candidate => string.Equals(candidate.Name, name, StringComparison.Ordinal)).ToArray();
        return matches.Length switch
        {
            1 => new TemplateResolution(matches[0].Id, null),
            0 => new TemplateResolution(null, NotFound(tool, name, options)),
            _ => new TemplateResolution(null, Ambiguous(tool, name, matches)),
        };
    }

    private async Task<IReadOnlyList<TemplateChoice>> AvailableAsync(long groupId, int kind, CancellationToken cancellationToken)
    {
        var response = await _templates.GetListAsync(groupId, kind, cancellationToken);

        // An unexpected or empty answer yields no options; the failing call then
        // refuses the name with a precise message until an ID is passed.
        if (response.Raw.ValueKind != JsonValueKind.Array)
        {
            return Array.Empty<TemplateChoice>();
        }

        return response.Raw.EnumerateArray()
            .Select(entry => new TemplateChoice(Number(entry, "ID"), Text(entry, "Name")))
            .Where(choice => choice.Id > 0)
            .ToArray();
    }

    private static long Number(JsonElement entry, string property)
    {
        return entry.TryGetProperty(property, out var value) && value.TryGetInt64(out var number)
            ? number
            : 0;
    }

    private static string Text(JsonElement entry, string property)
    {
        return entry.TryGetProperty(property, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString() ?? ""
            : "";
    }

    private static Dictionary<string, object?> UnknownGroup(string tool, string name)
    {
        return ErrorPayloads.General(
            tool,
            $"The template name '{name}' cannot be resolved because the group is not a valid GREYHOUND group name or ID.",
            "Use a group name returned by list_groups or its numeric ID, or pass the template ID, and retry.");
    }

    private static Dictionary<string, object?> NotFound(string tool, string name, IReadOnlyList<TemplateChoice> available)
    {
        var body = ErrorPayloads.General(
            tool,
            $"No template named '{name}' is available for this group and item type.",
            "Use the template ID or one of the exact names listed in 'available_templates' and retry.");
        body["available_templates"] = Describe(available);
        return body;
    }

    private static Dictionary<string, object?> Ambiguous(string tool, string name, IReadOnlyList<TemplateChoice> matches)
    {
        var body = ErrorPayloads.General(
            tool,
            $"The template name '{name}' is ambiguous.",
            "Pass the template ID of the intended template from 'matching_templates' and retry.");
        body["matching_templates"] = Describe(matches);
        return body;
    }

    /// <summary>
    /// For example, an option with ID 7 named "Offer" becomes { "id": 7, "name": "Offer" }.
    /// </summary>
    private static object[] Describe(IReadOnlyList<TemplateChoice> choices)
    {
        return choices.Select(choice => (object)new Dictionary<string, object?>
        {
            ["id"] = choice.Id,
            ["name"] = choice.Name,
        }).ToArray();
    }

    private sealed record TemplateChoice(long Id, string Name);
}
