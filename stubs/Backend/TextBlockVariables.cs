// Stand-in for the groupware backend (not the real server): a text block read with its variables filled in.
using System.Net;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Greyhound.Backend;

/// <summary>
/// RpcTextBlocks_GetWithVariables: the block as one flat object (no nested objects), its HtmlData and
/// TextData with every [$Name] placeholder filled, and HtmlVariables/TextVariables naming the
/// placeholders found ("$Name"). $User.X is the caller's field X, $Item.X the field X of the item
/// itemRef names; any other name takes the given variable of that name (with or without "$", case
/// ignored) and stays empty without one. Values go into HtmlData HTML-encoded.
/// </summary>
public static partial class TextBlockVariables
{
    [GeneratedRegex(@"\[(\$[\w.\-]+)\]")]
    private static partial Regex Placeholder();

    [Rpc("RpcTextBlocks_GetWithVariables")]
    private static JsonNode GetWithVariables(RpcCall call)
    {
        var block = call.Store.Get("TextBlocks", call.Id("id"), "Text block");
        var item = call.Long("itemRef") is > 0 and var itemRef ? Items.View(call.Store, call.Store.Get(Items.Table, itemRef, "Item")) : null;
        var given = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var variable in (call.Arg("variables") as JsonArray ?? []).OfType<JsonObject>())
            given[variable["Name"]?.ToString().TrimStart('$') ?? ""] = variable["Data"]?.ToString() ?? "";
        string Value(string name)
        {
            var bare = name.TrimStart('$');
            var source = bare.StartsWith("User.", StringComparison.OrdinalIgnoreCase) ? Store.PublicUser(call.User)
                : bare.StartsWith("Item.", StringComparison.OrdinalIgnoreCase) ? item ?? [] : null;
            if (source is null) return given.GetValueOrDefault(bare, "");
            return source.FirstOrDefault(pair => string.Equals(pair.Key, bare[5..], StringComparison.OrdinalIgnoreCase)).Value is JsonValue value ? value.ToString() : "";
        }

        var view = MasterData.View(call.Store, "TextBlocks", block);
        foreach (var key in view.Where(pair => pair.Value is JsonObject).Select(pair => pair.Key).ToArray()) view.Remove(key);
        foreach (var (data, names, html) in new[] { ("HtmlData", "HtmlVariables", true), ("TextData", "TextVariables", false) })
        {
            var text = block[data]?.ToString() ?? "";
            view[names] = new JsonArray([.. Placeholder().Matches(text).Select(match => match.Groups[1].Value).Distinct().Select(name => (JsonNode)name)]);
            view[data] = Placeholder().Replace(text, match => html ? WebUtility.HtmlEncode(Value(match.Groups[1].Value)) : Value(match.Groups[1].Value));
        }
        return view;
    }
}
