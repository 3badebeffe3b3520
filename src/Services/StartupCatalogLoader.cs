/*
 * Fills the shared reference catalog at startup from the backend's list endpoints. LoadAsync
 * fetches groups, topics, users, colors and user fields in that order, awaiting each before the
 * next, and assigns ID-to-label dictionaries to catalog properties. Each response passes through
 * Elements, which accepts a bare JSON array or an object holding a Values array and otherwise
 * throws. A throw halts the load, leaving the catalogs already assigned in place. LoadGroupsAsync
 * and LoadUserFieldsAsync are public, so those two parts can be reloaded alone.
 */
using System.Text.Json;
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Enrichment;
using Greyhound.Mcp.Logging;

namespace Greyhound.Mcp.Services;

public sealed class StartupCatalogLoader(IStartupCatalogClient client, ReferenceCatalogAccessor catalog)
{
    private readonly IStartupCatalogClient client = client;
    private readonly ReferenceCatalogAccessor catalog = catalog;

    public async Task LoadAsync(CancellationToken cancellationToken = default)
    {
        await LoadGroupsAsync(cancellationToken);

        // One topic list feeds two dictionaries keyed by the same IDs, one holding names and one
        // holding paths.
        var topics = Elements(await BackendResponse.RawAsync(client.Topic.GetListAsync(true, cancellationToken)), "RpcTopics_GetList");
        catalog.Topics = ToLabels(topics, "Name");
        catalog.TopicPaths = ToLabels(topics, "Path");

        var users = Elements(
            await BackendResponse.RawAsync(client.User.GetListAsync(true, cancellationToken)),
            "RpcUsers_GetList");
        // Display labels use FormattedName, falling back to Username when FormattedName is absent
        // or blank; UserLogins keeps only the username.
        catalog.Users = ToLabels(users, "FormattedName", "Username");
        catalog.UserLogins = ToLabels(users, "Username");

        var colors = Elements(await BackendResponse.RawAsync(client.Color.GetListAsync(true, cancellationToken)), "RpcColors_GetList");
        catalog.Colors = ToLabels(colors, "Name");

        await LoadUserFieldsAsync(cancellationToken);
    }

    public async Task LoadGroupsAsync(CancellationToken cancellationToken = default)
    {
        var groups = Elements(await BackendResponse.RawAsync(client.Group.GetListAsync(true, cancellationToken)), "RpcGroups_GetList");
        catalog.Groups = ToLabels(groups, "Name");
        catalog.GroupEmails = ToLabels(groups, "Email");
        catalog.GroupPaths = ToLabels(groups, "Path");
    }

    public async Task LoadUserFieldsAsync(CancellationToken cancellationToken = default)
    {
        var fields = Elements(await BackendResponse.RawAsync(client.UserField.GetListAsync(true, cancellationToken)), "RpcUserFields_GetList");
        catalog.UserFields = ToLabels(fields, "Name");
        catalog.UserFieldDefinitions = ToUserFieldDefinitions(fields);
    }

    private static JsonElement[] Elements(JsonElement value, string endpoint)
    {
        if (value.ValueKind == JsonValueKind.Array)
        {
            return [.. value.EnumerateArray()];
        }

        if (value.ValueKind == JsonValueKind.Object &&
            value.TryGetProperty("Values", out var values) &&
            values.ValueKind == JsonValueKind.Array)
        {
            return [.. values.EnumerateArray()];
        }

        // An empty array still passes above; only a response that is neither an array nor an
        // object with a Values array stops startup.
        throw new InvalidOperationException(
            $"Authoritative catalog endpoint '{endpoint}' returned no usable list. Startup cannot continue with an empty catalog.");
    }

    /// <summary>
    /// Builds an ordinal ID-to-label map: the ID's JSON text becomes the key, and the label is the
    /// first listed property with non-blank text. Example: {"ID": 7, "FormattedName": "",
    /// "Username": "jd"} with FormattedName, Username yields "7" -&gt; "jd".
    /// </summary>
    private static Dictionary<string, string> ToLabels(JsonElement[] elements, params string[] labelProperties)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);

        foreach (var element in elements)
        {
            // Elements lacking an ID, or lacking any non-blank label, are skipped rather than
            // failing the load.
            if (!element.TryGetProperty("ID", out var idValue))
            {
                continue;
            }

            var label = labelProperties
                .Select(property => element.TryGetProperty(property, out var value) ? value.ToString() : null)
                .FirstOrDefault(text => !string.IsNullOrWhiteSpace(text));

            if (!string.IsNullOrWhiteSpace(label))
            {
                // Add throws on a repeated ID, so duplicate IDs in one response abort the load.
                result.Add(idValue.ToString(), label);
            }
        }

        return result;
    }

    private static Dictionary<string, UserFieldDefinition> ToUserFieldDefinitions(JsonElement[] elements)
    {
        // ToDictionary likewise throws on repeated IDs; unlike ToLabels, fields without a Name are
        // kept with an empty name.
        return elements
            .Where(field => field.TryGetProperty("ID", out _))
            .ToDictionary(
                field => field.GetProperty("ID").ToString(),
                CreateUserFieldDefinition,
                StringComparer.Ordinal);
    }

    private static UserFieldDefinition CreateUserFieldDefinition(JsonElement field)
    {
        var name = field.TryGetProperty("Name", out var value) ? value.ToString() : string.Empty;
        var description = field.TryGetProperty("Description", out var descriptionValue) ? descriptionValue.ToString() : null;
        // DataType falls back to 8 when it is missing, not a number or outside the Int32 range.
        var dataType = field.TryGetProperty("DataType", out var dataTypeValue) && dataTypeValue.ValueKind == JsonValueKind.Number && dataTypeValue.TryGetInt32(out var parsedDataType)
            ? parsedDataType
            : 8;
        // Only a JSON true counts as read-only; a string "true" or a missing property gives false.
        var readOnly = field.TryGetProperty("ReadOnly", out var readOnlyValue) && readOnlyValue.ValueKind == JsonValueKind.True;
        // Protects defaults to 0 under the same rules as DataType.
        var protects = field.TryGetProperty("Protects", out var protectsValue) && protectsValue.ValueKind == JsonValueKind.Number && protectsValue.TryGetInt32(out var parsedProtects)
            ? parsedProtects
            : 0;

        return new UserFieldDefinition(name, description, dataType, readOnly, protects);
    }
}
