/*
 * Exposes text-block search and fetch as MCP tools that forward each call to the injected
 * text-block service. Descriptions come from TextBlockToolMetadata, and the JSON variables
 * argument is flattened into a string map first.
 */
using ModelContextProtocol.Server;
using Greyhound.Mcp.Services;
using System.ComponentModel;
using System.Text.Json;

namespace Greyhound.Mcp.Tools.TextBlocks;

[McpServerToolType]
public sealed class TextBlockCapabilityTools
{
    private readonly ITextBlockService _service;
    public TextBlockCapabilityTools(ITextBlockService service) => _service = service;

    [McpServerTool(Name = "list_textblocks")]
    [Description(TextBlockToolMetadata.ListTextblocksDescription)]
    public Task<object?> ListTextBlocks(string? query = null, int limit = 25) =>
        _service.ListTextBlocksAsync(query, limit);

    /// <summary>
    /// A missing textblock_id reaches the service as an empty string, and a present id is formatted
    /// culture-invariantly, so 1234 stays "1234".
    /// </summary>
    [McpServerTool(Name = "get_textblock")]
    [Description(TextBlockToolMetadata.GetTextblockDescription)]
    public Task<object?> GetTextBlock(long? textblock_id = null, JsonElement? variables = null, long? item_id = null) =>
        _service.GetTextBlockAsync(textblock_id?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "", ParseVariables(variables), item_id);

    private static Dictionary<string, string>? ParseVariables(JsonElement? variables)
    {
        if (variables is not { ValueKind: JsonValueKind.Object } v) return null;
        // Keys compare ordinally and each value is the element's text, so {"Name":"Meier","Nr":5}
        // becomes Name→Meier and Nr→5. A repeated key throws.
        return v.EnumerateObject().ToDictionary(property => property.Name, property => property.Value.ToString(), StringComparer.Ordinal);
    }
}
