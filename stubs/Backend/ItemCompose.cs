// Stand-in for the groupware backend (not the real server): what composing items needs beyond New/Put/Delete:
// marking an incoming message as answered, and the templates a group offers for an item kind.
using System.Text.Json.Nodes;

namespace Greyhound.Backend;

public static class ItemCompose
{
    private const long QuestionState = 2;

    /// <summary>
    /// Marks a message item (kinds 0..4) as answered: state question; a topic, color or text block
    /// other than 0 is set, 0 leaves it as it is; a remark is added to the item's remarks.
    /// </summary>
    [Rpc("RpcItems_SetQuestionEx")]
    private static JsonNode? SetQuestionEx(RpcCall call)
    {
        var id = call.Id();
        var item = Items.Writable(call, id);
        if (Store.Reference(item["Kind"], "Kind") is not (>= 0 and <= 4))
            throw BackendError.BadRequest($"Item {id} is not a message item; only received messages can be marked as answered.");
        foreach (var (reference, table, what) in new[] { ("TopicRef", "Topics", "Topic"), ("ColorRef", "Colors", "Color"), ("TextBlockRef", "TextBlocks", "Text block") })
            if (call.Long(reference) is > 0 and var refId) item[reference] = (long)call.Store.Get(table, refId, what)["ID"]!;
        item["State"] = QuestionState;
        ItemSetters.AddRemark(call, item, call.Text("Remark"));
        Items.Touch(item);
        return null;
    }

    /// <summary>
    /// The templates assigned to the group (Groups: [{GroupRef, DefaultKinds}]) whose Kinds mask holds
    /// the item kind (an index 0..9), each as {ID, Name, Kinds, Default}; Default when the group's
    /// DefaultKinds holds that kind.
    /// </summary>
    [Rpc("RpcTemplates_GetList")]
    private static JsonNode TemplateList(RpcCall call)
    {
        var groupRef = call.Long("groupRef") ?? 0;
        var kind = call.Long("kind") is >= 0 and <= 9 and var index ? 1L << (int)index : throw BackendError.BadRequest("kind must be an item kind 0..9.");
        var rows = from template in call.Store.Table("Templates").Values
                   let assignment = (template["Groups"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(entry => Store.Reference(entry["GroupRef"], "GroupRef") == groupRef)
                   where assignment is not null && ((Store.Reference(template["Kinds"], "Kinds") ?? 0) & kind) != 0
                   select (JsonNode)new JsonObject
                   {
                       ["ID"] = template["ID"]?.DeepClone(),
                       ["Name"] = template["Name"]?.DeepClone(),
                       ["Kinds"] = template["Kinds"]?.DeepClone(),
                       ["Default"] = ((Store.Reference(assignment["DefaultKinds"], "DefaultKinds") ?? 0) & kind) != 0,
                   };
        return new JsonArray([.. rows]);
    }
}
