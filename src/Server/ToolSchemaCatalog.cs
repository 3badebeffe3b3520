using System.Text.Json;
using System.Text.Json.Nodes;
using Greyhound.Mcp.Tools.Administration;
using Greyhound.Mcp.Tools.Attachments;
using Greyhound.Mcp.Tools.Classification;
using Greyhound.Mcp.Tools.Communication;
using Greyhound.Mcp.Tools.Contacts;
using Greyhound.Mcp.Tools.Items;
using Greyhound.Mcp.Tools.Locking;
using Greyhound.Mcp.Tools.Lookups;
using Greyhound.Mcp.Tools.Metadata;
using Greyhound.Mcp.Tools.TextBlocks;

namespace Greyhound.Mcp.Server;

/// <summary>
/// The MCP-protocol layer of the tool schema catalog. Domain schemas are authored next to the
/// methods each tool calls (see the <c>*ToolMetadata</c> types); this class only gathers them and
/// applies the protocol conventions the clients require — no string/integer union types and no
/// <c>$ref</c> indirection.
/// </summary>
public static class ToolSchemaCatalog
{
    /// <summary>
    /// Built once, when the class is first used. A missing tool name or a duplicate tool name
    /// surfaces as a TypeInitializationException on first access.
    /// </summary>
    public static IReadOnlyDictionary<string, JsonElement> Schemas { get; } = BuildSchemas();

    /// <summary>Every tool's schema, keyed by the MCP tool name.</summary>
    private static Dictionary<string, JsonElement> BuildSchemas()
    {
        var schemas = CollectDomainSchemas();
        ApplyProtocolOverrides(schemas);
        NormalizeSchemas(schemas);
        return schemas;
    }

    /// <summary>
    /// ToDictionary throws if two groups define the same tool name. Ordinal comparison means names
    /// differing only in case are separate tools.
    /// </summary>
    private static Dictionary<string, JsonElement> CollectDomainSchemas() =>
        new IReadOnlyDictionary<string, JsonElement>[]
        {
            ItemToolMetadata.Schemas,
            ContactToolMetadata.Schemas,
            LookupToolMetadata.Schemas,
            TextBlockToolMetadata.Schemas,
            AttachmentToolMetadata.Schemas,
            ClassificationToolMetadata.Schemas,
            LockToolMetadata.Schemas,
            MetadataToolMetadata.Schemas,
            CommunicationToolMetadata.Schemas,
            AdministrationToolMetadata.Schemas,
        }
        .SelectMany(group => group)
        .ToDictionary(entry => entry.Key, entry => entry.Value, StringComparer.Ordinal);

    /// <summary>
    /// Shapes the domain schemas do not control: the item color, flattened from a union to a plain
    /// string, and item creation's recipient rules: recipients are required for non-draft emails,
    /// faxes, letters and messages, and for non-draft calls unless the call is incoming.
    /// Applied before normalization, which removes the <c>$defs</c> these refer to.
    /// </summary>
    private static void ApplyProtocolOverrides(Dictionary<string, JsonElement> schemas)
    {
        // JsonElement is read-only, so the schema is edited as a JsonNode copy and then parsed
        // back. The indexer throws if the tool is not in the catalog.
        var setItemColor = JsonNode.Parse(schemas["set_item_color"].GetRawText())!.AsObject();
        var colorProperty = setItemColor["properties"]!.AsObject()["color"]!.AsObject();
        colorProperty.Remove("oneOf");
        colorProperty["type"] = "string";
        // Clone gives an element that does not depend on the parsed document.
        schemas["set_item_color"] = JsonDocument.Parse(setItemColor.ToJsonString()).RootElement.Clone();

        var create = JsonNode.Parse(schemas["create_item"].GetRawText())!.AsObject();
        // This replaces any allOf the domain schema already had.
        create["allOf"] = new JsonArray
        {
            RecipientsRequiredFor(new JsonObject
            {
                ["kind"] = new JsonObject { ["enum"] = new JsonArray { (JsonNode)"email", "fax", "letter", "message" } },
            }),
            new JsonObject
            {
                ["if"] = new JsonObject
                {
                    ["properties"] = new JsonObject
                    {
                        ["kind"] = new JsonObject { ["const"] = "call" },
                        ["direction"] = new JsonObject { ["const"] = "incoming" },
                    },
                    ["required"] = new JsonArray { (JsonNode)"direction" },
                },
                ["else"] = RecipientsRequiredFor(new JsonObject { ["kind"] = new JsonObject { ["const"] = "call" } }),
            },
        };
        schemas["create_item"] = JsonDocument.Parse(create.ToJsonString()).RootElement.Clone();
    }

    /// <summary>
    /// An <c>if</c>/<c>then</c> clause requiring <c>recipients</c> whenever the given property
    /// conditions match and the item is not a draft.
    /// </summary>
    private static JsonObject RecipientsRequiredFor(JsonObject condition) =>
        new()
        {
            ["if"] = new JsonObject { ["properties"] = WithDraftFalse(condition) },
            ["then"] = new JsonObject { ["required"] = new JsonArray { (JsonNode)"recipients" } },
        };

    /// <summary>
    /// This mutates and returns the caller's object, so each condition must be a fresh JsonObject.
    /// Neither kind nor draft is required in the if, so an omitted draft counts as not a draft. For
    /// example, {"kind":"email"} with no draft must still have recipients.
    /// </summary>
    private static JsonObject WithDraftFalse(JsonObject condition)
    {
        condition["draft"] = new JsonObject { ["const"] = false };
        return condition;
    }

    /// <summary>Normalizes every schema in place; see <see cref="NormalizeSchema"/>.</summary>
    private static void NormalizeSchemas(Dictionary<string, JsonElement> schemas)
    {
        // Collected first: normalizing replaces the entry under a key being enumerated.
        foreach (var name in schemas.Keys.ToArray())
        {
            schemas[name] = NormalizeSchema(schemas[name]);
        }
    }

    /// <summary>
    /// Each domain schema is self-contained (its method parameters reference its own <c>$defs</c>),
    /// but the agent surface contract forbids <c>$ref</c> inside the exposed MCP tool schema. This keeps
    /// every domain object nested and tool-specific: local definitions are inlined at use sites, then
    /// the component is removed. External/remote references are intentionally not resolved here.
    /// </summary>
    private static JsonElement NormalizeSchema(JsonElement schemaElement)
    {
        // The edits are made on a detached copy of the schema.
        var schema = JsonNode.Parse(schemaElement.GetRawText())!.AsObject();
        // The root is passed separately so references resolve against the top-level $defs at any
        // depth.
        var normalized = InlineLocalDefinitions(schema, schema).AsObject();
        normalized.Remove("$defs");
        NormalizeUnionTypes(normalized);
        return JsonDocument.Parse(normalized.ToJsonString()).RootElement.Clone();
    }

    private static JsonNode? InlineLocalDefinitions(JsonNode? node, JsonObject root)
    {
        if (node is JsonObject obj)
        {
            // Only an object whose sole member is $ref gets replaced. A $ref with sibling
            // keywords, such as a description, stays as written.
            if (obj.Count == 1 && obj["$ref"]?.GetValue<string>() is { } reference && ResolveLocalDefinition(root, reference) is { } definition)
            {
                // The clone is needed because a node can have only one parent and one definition
                // may be used at several sites. The recursion also inlines references nested
                // inside the definition.
                return InlineLocalDefinitions(definition.DeepClone(), root);
            }

            // The snapshot allows members to be replaced while iterating.
            foreach (var property in obj.ToArray())
            {
                var replacement = InlineLocalDefinitions(property.Value, root);
                if (!ReferenceEquals(replacement, property.Value))
                {
                    obj[property.Key] = replacement;
                }
            }
        }
        else if (node is JsonArray array)
        {
            for (var index = 0; index < array.Count; index++)
            {
                var replacement = InlineLocalDefinitions(array[index], root);
                if (!ReferenceEquals(replacement, array[index]))
                {
                    array[index] = replacement;
                }
            }
        }

        return node;
    }

    private static JsonNode? ResolveLocalDefinition(JsonObject root, string reference)
    {
        const string Prefix = "#/$defs/";
        if (!reference.StartsWith(Prefix, StringComparison.Ordinal))
        {
            return null;
        }

        // Unescaping follows JSON Pointer, with ~1 before ~0. For example, "a~1b" becomes "a/b",
        // and "a~01" becomes "a~1", not "a/".
        var name = reference[Prefix.Length..].Replace("~1", "/", StringComparison.Ordinal).Replace("~0", "~", StringComparison.Ordinal);
        // This returns null when there is no $defs or no matching name, which leaves that $ref in
        // place.
        return root["$defs"]?[name];
    }

    /// <summary>
    /// Walks the whole generated tree and collapses any <c>oneOf</c> union or <c>type</c> array
    /// containing both <c>string</c> and <c>integer</c> into plain <c>string</c>.
    /// Such unions exist only so the C# signatures accept a JSON number <i>and</i> a numeric string
    /// (MCP clients routinely serialize IDs as bare numbers); the wire format is digit strings.
    /// An <c>integer</c>×<c>integer</c> union would survive untouched.
    /// </summary>
    private static void NormalizeUnionTypes(JsonNode? node)
    {
        if (node is JsonObject obj)
        {
            // All options are dropped, not just the string and integer ones. For example, oneOf
            // [{type:string},{type:integer}] becomes {type:"string"}.
            if (obj["oneOf"] is JsonArray union
                && union.OfType<JsonObject>().Any(option => option["type"]?.GetValue<string>() == "string")
                && union.OfType<JsonObject>().Any(option => option["type"]?.GetValue<string>() == "integer"))
            {
                obj.Remove("oneOf");
                obj["type"] = "string";
            }
            else if (obj["type"] is JsonArray typeUnion
                && typeUnion.Any(type => string.Equals(type?.GetValue<string>(), "string", StringComparison.Ordinal))
                && typeUnion.Any(type => string.Equals(type?.GetValue<string>(), "integer", StringComparison.Ordinal)))
            {
                // Other members are dropped too. For example, ["string","integer","null"] becomes
                // "string".
                obj["type"] = "string";
            }

            // Recursion continues below a collapsed node, so nested unions are handled as well.
            foreach (var child in obj.Select(pair => pair.Value).ToArray())
            {
                NormalizeUnionTypes(child);
            }
        }
        else if (node is JsonArray array)
        {
            foreach (var child in array.ToArray())
            {
                NormalizeUnionTypes(child);
            }
        }
    }
}
