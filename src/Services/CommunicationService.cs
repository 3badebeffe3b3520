/*
 * Exposes item operations that create communication items, set an item's question data and delete
 * items permanently against the GREYHOUND backend, returning dictionaries rather than throwing for
 * most failures. Creation runs in this order: call-detail validation, a policy check, a recipient
 * check, group and topic resolution, template resolution, payload building, the backend call and a
 * read-back of the stored body. Set-question and delete go through ExecuteLockedAsync, which
 * checks policy and runs the backend call under an item lock. Catalog lookups turn names into
 * reference IDs, and GroupItemDefaults supplies a default template and an email signature per
 * group.
 */
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Server;
using System.Globalization;
using System.Text.Json;
using Greyhound.Mcp.Enrichment;
using Microsoft.Extensions.Logging;

namespace Greyhound.Mcp.Services;

public sealed class CommunicationService
{
    private ICommunicationClient communicationClient;
    private ToolAccessPolicy policy;
    private readonly LockWorkflow locks;
    private readonly GroupItemDefaults defaults;
    private readonly TemplateNameResolver templateResolver;
    private readonly ReferenceCatalogAccessor catalog;

    /// <summary>
    /// The defaults helper and the template resolver are built over the same communication client,
    /// so every backend read and write shares one connection object. With no catalog given, a new
    /// ReferenceCatalogAccessor is used, and the sender-address check in CreateItemAsync depends on
    /// that catalog's groups.
    /// </summary>
    public CommunicationService(ICommunicationClient communicationClient, IItemLockClient lockClient, ToolAccessPolicy policy, ReferenceCatalogAccessor? catalog = null, ILogger<CommunicationService>? logger = null)
    {
        this.communicationClient = communicationClient;
        this.policy = policy;
        locks = new LockWorkflow(lockClient);
        defaults = new GroupItemDefaults(this.communicationClient, logger);
        templateResolver = new TemplateNameResolver(this.communicationClient.Template);
        this.catalog = catalog ?? new ReferenceCatalogAccessor();
    }

    /// <summary>
    /// Topic and colour go through the catalog only when supplied, and a missing topic, colour or
    /// text block reference is sent as 0L. The id check and the catalog lookups run outside
    /// ExecuteLockedAsync's try block, so anything they throw reaches the caller unconverted.
    /// </summary>
    public Task<IReadOnlyDictionary<string, object?>> SetItemQuestionExAsync(ReplyToItemRequest request, CancellationToken cancellationToken = default)
    {
        Validate(request.ItemId);
        object? topic = request.Topic is null ? null : ServiceExecutionRules.ResolveCatalogReference("topic", request.Topic, catalog);
        object? color = request.Color is null ? null : ServiceExecutionRules.ResolveCatalogReference("color", request.Color, catalog);
        return ExecuteLockedAsync("set_item_question_ex", request.ItemId, id => BackendResponse.AsDictionaryAsync<object>(communicationClient.Item.SetQuestionExAsync(id, topic ?? 0L, color ?? 0L, request.TextBlockRef ?? 0L, request.Remark, cancellationToken)), cancellationToken);
    }

    /// <summary>
    /// Checks run cheapest first and return a completed error task without touching the backend.
    /// For example, kind "email" with draft=false and no recipients counts as outgoing and fails
    /// the recipients check, while kind "call" with direction "incoming" is not outgoing and needs
    /// none.
    /// </summary>
    public Task<IReadOnlyDictionary<string, object?>> CreateItemAsync(CreateCommunicationItemRequest request, CancellationToken cancellationToken = default)
    {
        Dictionary<string, object?>? callError = ValidateCallDetails(request);
        if (callError is not null) return Task.FromResult<IReadOnlyDictionary<string, object?>>(callError);
        bool outgoing = IsOutgoingCommunication(request) && !request.Draft;
        // The outgoing flag is passed so the policy can treat sending differently from creating an
        // item that is not sent.
        Dictionary<string, object?>? denied = ServiceExecutionRules.CheckPolicy(policy, "create_item", outgoing);
        if (denied is not null) return Task.FromResult<IReadOnlyDictionary<string, object?>>(denied);
        if (IsOutgoingCommunication(request) && !request.Draft
            && (request.Recipients is null || request.Recipients.Count == 0))
        {
            return Task.FromResult<IReadOnlyDictionary<string, object?>>(ServiceExecutionRules.ConvertException("create_item",
                new ArgumentException("recipients is required for communication items that are sent and must contain at least one address. To prepare a message without recipients, create a draft with draft=true."),
                "Provide at least one recipient address, or create a draft without recipients with draft=true, and retry."));
        }
        object? groupValue = ServiceExecutionRules.ResolveCatalogReference("group", request.Group, catalog);
        if (!TryGetReferenceId(groupValue, out long groupId))
        {
            return Task.FromResult<IReadOnlyDictionary<string, object?>>(ServiceExecutionRules.ConvertException("create_item",
                new ArgumentException($"'{request.Group}' is not a valid GREYHOUND group name or ID."),
                "Use a group name returned by list_groups or its numeric ID and retry."));
        }
        string groupKey = groupId.ToString(CultureInfo.InvariantCulture);
        // The sender-address check applies only when the catalog has groups loaded, so an empty
        // catalog lets any resolved group send email.
        if (IsEmailKind(request.Kind) && catalog.Groups.Count > 0 && !catalog.GroupEmails.ContainsKey(groupKey))
        {
            return Task.FromResult<IReadOnlyDictionary<string, object?>>(ServiceExecutionRules.ConvertException("create_item",
                new ArgumentException($"The group '{request.Group}' has no configured email sender address."),
                "Choose a group with can_send_email=true in list_groups and retry."));
        }
        // A null topic stays null and is later dropped from the payload. A blank topic becomes 0L,
        // and any other value is resolved through the catalog.
        object? topicValue = request.Topic is null
            ? null
            : string.IsNullOrWhiteSpace(request.Topic.ToString()) ? 0L : ServiceExecutionRules.ResolveCatalogReference("topic", request.Topic, catalog);
        return CreateAsync(request with { Topic = topicValue }, groupId, cancellationToken);
    }

    /// <summary>
    /// The delete runs under the item lock and policy check of ExecuteLockedAsync, and the id is
    /// validated first, outside that method's exception handling.
    /// </summary>
    public Task<IReadOnlyDictionary<string, object?>> DeleteItemPermanentAsync(long itemId, CancellationToken cancellationToken = default)
    {
        Validate(itemId);
        return ExecuteLockedAsync("delete_item_permanent", itemId, id => BackendResponse.AsDictionaryAsync<object>(communicationClient.Item.DeleteAsync(id, cancellationToken)), cancellationToken);
    }

    /// <summary>
    /// The policy check runs synchronously, so a denial comes back as a completed task. The local
    /// async function keeps the lock work and its try block apart from that fast path.
    /// </summary>
    private Task<IReadOnlyDictionary<string, object?>> ExecuteLockedAsync(string tool, long itemId, Func<long, Task<IReadOnlyDictionary<string, object?>>> operation, CancellationToken cancellationToken)
    {
        Dictionary<string, object?>? denied = ServiceExecutionRules.CheckPolicy(policy, tool, false);
        if (denied is not null) return Task.FromResult<IReadOnlyDictionary<string, object?>>(denied);
        return ExecuteCoreAsync();

        async Task<IReadOnlyDictionary<string, object?>> ExecuteCoreAsync()
        {
            try
            {
                // Only the single-item operation is meaningful for this one-element id array. The
                // batch delegate throws if LockWorkflow ever calls it, and that exception is
                // converted like any other.
                IReadOnlyDictionary<string, object?> response = await locks.ExecuteAsync(new[] { itemId }, operation, _ => throw new InvalidOperationException("Batch operation is not supported."), cancellationToken);
                return MutationResult.Success(response, new[] { itemId });
            }
            catch (Exception ex) { return ServiceExecutionRules.ConvertException(tool, ex, "Review the GREYHOUND error message and correct the requested operation."); }
        }
    }

    /// <summary>
    /// The resolved template replaces the requested one before the payload is built, so
    /// BuildItemAsync sees a null template only when none was requested or resolved.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, object?>> CreateAsync(CreateCommunicationItemRequest request, long groupId, CancellationToken cancellationToken)
    {
        TemplateResolution resolution = await ResolveTemplateAsync(request, groupId, cancellationToken);
        if (resolution.Error is not null) return resolution.Error;
        request = request with { Template = resolution.Template };
        try
        {
            IReadOnlyDictionary<string, object?> item = await BuildItemAsync(request, groupId, cancellationToken);
            IReadOnlyDictionary<string, object?> response = await BackendResponse.AsDictionaryAsync<long?>(communicationClient.Item.NewAsync(BackendResponse.AsApiPayload(item), false, cancellationToken));
            // A backend error payload is returned as it stands, without verification or the extra
            // result fields.
            if (response.ContainsKey("error")) return response;
            long itemId = CreatedItemId(response);
            string groupKey = groupId.ToString(CultureInfo.InvariantCulture);
            bool? bodyVerified = null;
            // The stored body is read back only when an id was obtained and the payload carried
            // Properties, meaning body content was sent. An id of 0 skips verification.
            if (itemId > 0 && item.ContainsKey("Properties"))
            {
                bodyVerified = await VerifyBodyAsync(itemId, cancellationToken);
                // Only an explicit false fails the call. The item already exists at that point, so
                // the error carries item_id for follow-up.
                if (bodyVerified == false)
                {
                    Dictionary<string, object?> failure = ErrorPayloads.General("create_item",
                        $"Item {itemId} was created, but GREYHOUND did not store the body content.",
                        $"Check item {itemId} with get_item; set the content again with update_draft (drafts) or remove the item.");
                    failure["error"] = "body_not_persisted";
                    failure["item_id"] = itemId;
                    return failure;
                }
            }
            // The backend response is copied and then extended. from_group falls back to the
            // numeric id text when the catalog has no name, and from_address is null when the
            // group has no email address.
            var result = new Dictionary<string, object?>(response, StringComparer.Ordinal)
            {
                ["ok"] = true,
                ["item_id"] = itemId,
                ["kind"] = request.Kind,
                ["subject"] = request.Subject,
                ["from_group"] = catalog.Groups.GetValueOrDefault(groupKey) ?? groupId.ToString(CultureInfo.InvariantCulture),
                ["from_address"] = catalog.GroupEmails.GetValueOrDefault(groupKey)
            };
            // body_verified is left out when verification was skipped or could not read the item
            // back.
            if (bodyVerified is not null) result["body_verified"] = bodyVerified;
            return result;
        }
        catch (Exception ex) { return ServiceExecutionRules.ConvertException("create_item", ex, "Review the GREYHOUND error message and correct the requested operation."); }
    }

    private async Task<TemplateResolution> ResolveTemplateAsync(CreateCommunicationItemRequest request, long groupId, CancellationToken cancellationToken)
    {
        // A resolver exception becomes a TemplateResolution with a null template and a converted
        // error, which CreateAsync returns directly.
        try { return await templateResolver.ResolveAsync("create_item", request.Template, groupId, KindValue(request.Kind), cancellationToken); }
        catch (Exception ex) { return new(null, ServiceExecutionRules.ConvertException("create_item", ex, "Review the GREYHOUND error message and correct the requested operation.")); }
    }

    private async Task<IReadOnlyDictionary<string, object?>> BuildItemAsync(CreateCommunicationItemRequest request, long groupId, CancellationToken cancellationToken)
    {
        var payload = new List<KeyValuePair<string, object?>>
        {
            new("Kind", KindValue(request.Kind)),
            new("Subject", request.Subject),
            new("GroupRef", groupId),
            new("Recipients", BackendItemPayload.ToAddressList(request.Recipients)),
            new("TopicRef", request.Topic),
            new("UserRef", request.User is null ? null : ServiceExecutionRules.ResolveCatalogReference("user", request.User, catalog)),
            new("Priority", PriorityValues.ToBackendValue(request.Priority)),
            new("TemplateRef", BackendItemPayload.NormalizeTemplate(request.Template)),
            new("AttachmentPaths", request.AttachmentPaths),
            new("UserFields", request.UserFields is null ? null : BackendItemPayload.ResolveUserFields(request.UserFields, catalog)),
            new("State", InitialState(request)),
            new("From", BackendItemPayload.ToAddress(request.Sender))
        };
        // Null values are dropped so the backend receives only the fields that were actually set.
        var item = payload.Where(pair => pair.Value is not null).ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.Ordinal)!;
        // For a reply, the referenced item is fetched and its Number is copied when it is not
        // blank, so the new item carries the same number.
        if (request.ReplyToItemId is not null)
        {
            item["RefID"] = request.ReplyToItemId;
            IReadOnlyDictionary<string, object?> referred = await BackendResponse.AsDictionaryAsync<Greyhound.Mcp.GreyhoundLib.Items.RpcDetailedItem>(communicationClient.Item.GetAsync(request.ReplyToItemId.Value, false, cancellationToken));
            if (referred.TryGetValue("Number", out object? number) && !string.IsNullOrWhiteSpace(number?.ToString())) item["Number"] = number;
        }
        int flags = SendFlags(request);
        if (flags != 0) item["Flags"] = flags;
        // The group's default template for this kind is used only when no template was requested
        // or resolved.
        if (request.Template is null && await defaults.FindDefaultTemplateAsync(groupId, KindValue(request.Kind), cancellationToken) is { } foundTemplate) item["TemplateRef"] = foundTemplate;
        string? emailSignatureHtml = IsEmailKind(request.Kind)
            ? await defaults.FindEmailSignatureHtmlAsync(groupId, cancellationToken)
            : null;
        // A signature alone is enough to create body properties. Kinds for which
        // BodyPropertyForKind returns null get no body, even when BodyHtml was supplied.
        if ((request.BodyHtml is not null || request.BodyText is not null) || emailSignatureHtml is not null)
        {
            string? property = BackendItemPayload.BodyPropertyForKind(KindValue(request.Kind));
            if (property is not null)
            {
                // HTML takes precedence over plain text, and plain text is converted to HTML so
                // the editor data is always HTML.
                string? rawHtml = request.BodyHtml ?? (request.BodyText is null ? null : BackendItemPayload.PlainTextToHtml(request.BodyText));
                string? effectiveHtml = BackendItemPayload.AppendSignature(rawHtml, emailSignatureHtml);
                string editorHtml = BackendItemPayload.BuildEditorHtml(effectiveHtml ?? string.Empty);
                // With a signature and HTML, the view text comes from the combined HTML. Otherwise
                // it is the plain text when no HTML was given, or the HTML with tags stripped.
                string? viewText = emailSignatureHtml is not null && effectiveHtml is not null ? ContentParts.ToText(effectiveHtml) : (request.BodyHtml is null ? request.BodyText : BackendItemPayload.StripHtml(request.BodyHtml));
                item["Properties"] = new Dictionary<string, object?> { [property] = new Dictionary<string, object?> { ["EditorData"] = editorHtml, ["ViewData"] = viewText } };
                if (viewText is not null) item["ViewData"] = viewText;
                // Existing flags are parsed and OR'ed with the HTML flag, so a waiting or unsent
                // bit set above is kept alongside it.
                long currentFlags = item.TryGetValue("Flags", out object? existingFlags) && long.TryParse(existingFlags?.ToString(), out long parsed) ? parsed : 0L;
                item["Flags"] = currentFlags | BackendItemPayload.UseHtmlFlag;
            }
        }
        return item;
    }

    /// <summary>
    /// Returns a tri-state: true or false from HasBody, or null when the read fails, comes back
    /// empty or contains an error. A null lets creation succeed without a verdict.
    /// </summary>
    private async Task<bool?> VerifyBodyAsync(long itemId, CancellationToken cancellationToken)
    {
        try
        {
            IReadOnlyDictionary<string, object?> item = await BackendResponse.AsNormalizedDictionaryAsync<Greyhound.Mcp.GreyhoundLib.Items.RpcDetailedItem>(communicationClient.Item.GetAsync(itemId, false, cancellationToken));
            if (item.Count == 0 || item.ContainsKey("error")) return null;
            return BackendItemPayload.HasBody(item);
        }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Returns null when neither direction nor sender is given. A sender is only checked against
    /// the kind, and direction must be "incoming" or "outgoing" in any letter case.
    /// </summary>
    private static Dictionary<string, object?>? ValidateCallDetails(CreateCommunicationItemRequest request)
    {
        if (request.Direction is null && request.Sender is null) return null;
        if (!IsCallKind(request.Kind)) return ServiceExecutionRules.ConvertException("create_item", new ArgumentException("direction and sender are only supported for kind 'call'."), "Omit direction and sender for this kind and retry.");
        if (request.Direction is not null && !IsKnownDirection(request.Direction)) return ServiceExecutionRules.ConvertException("create_item", new ArgumentException($"Unknown direction '{request.Direction}'. Use 'incoming' or 'outgoing'."), "Use direction='incoming' for a received call or 'outgoing' for a call you made, and retry.");
        if (IsIncomingCall(request) && request.Draft) return ServiceExecutionRules.ConvertException("create_item", new ArgumentException("An incoming call cannot be created as a draft."), "Omit draft for incoming calls and retry.");
        return null;
    }

    /// <summary>
    /// Example: a waiting, outgoing, non-draft email gets both the waiting and unsent masks. A
    /// draft gets the waiting mask at most.
    /// </summary>
    private static int SendFlags(CreateCommunicationItemRequest request)
    {
        int flags = request.Waiting ? ItemFlags.Mask["waiting"] : 0;
        if (IsOutgoingCommunication(request) && !request.Draft) flags |= ItemFlags.Mask["unsent"];
        return flags;
    }
    /// <summary>
    /// Draft gives 6, a reply gives 3 (answer), an incoming call gives 0, everything else gives 1.
    /// A draft outgoing call or a reply draft is 6.
    /// </summary>
    private static int InitialState(CreateCommunicationItemRequest request) => request.Draft ? 6 : request.ReplyToItemId is not null ? 3 : (IsIncomingCall(request) ? 0 : 1);
    /// <summary>
    /// A call with no direction is not an incoming call, so it counts as outgoing and needs
    /// recipients unless it is a draft.
    /// </summary>
    private static bool IsOutgoingCommunication(CreateCommunicationItemRequest request) => IsCommunicationKind(request.Kind) && !IsIncomingCall(request);
    private static bool IsIncomingCall(CreateCommunicationItemRequest request) => IsCallKind(request.Kind) && string.Equals(request.Direction, "incoming", StringComparison.OrdinalIgnoreCase);
    private static bool IsKnownDirection(string direction) => direction.ToLowerInvariant() is "incoming" or "outgoing";
    /// <summary>
    /// Kinds can arrive as names in any case or as their exact numeric text. Here "4" matches but
    /// "04" does not.
    /// </summary>
    private static bool IsCallKind(string kind) => kind.Equals("call", StringComparison.OrdinalIgnoreCase) || kind == "4";
    private static bool IsCommunicationKind(string kind) => kind.ToLowerInvariant() switch { "email" or "fax" or "letter" or "message" or "call" or "0" or "1" or "2" or "3" or "4" => true, _ => false };
    private static bool IsEmailKind(string kind) => kind.Equals("email", StringComparison.OrdinalIgnoreCase) || kind == "0";
    /// <summary>
    /// Names map to fixed codes. Other text is parsed as a number as given, so "12" yields 12, and
    /// anything unparsable yields -1.
    /// </summary>
    private static int KindValue(string kind) => kind.ToLowerInvariant() switch
    {
        "email" => 0, "fax" => 1, "letter" => 2, "message" => 3, "call" => 4, "appointment" => 5, "task" => 6, "note" => 7, "contact" => 8, "file" => 9, _ => int.TryParse(kind, out int value) ? value : -1
    };
    private static void Validate(long itemId)
    {
        ServiceExecutionRules.RequirePositiveItemId(itemId);
    }

    /// <summary>
    /// A JsonElement number is read as Int64. Any other element falls back to parsing its text, so
    /// a JSON string "42" also resolves to 42. A null value fails.
    /// </summary>
    private static bool TryGetReferenceId(object? value, out long id)
    {
        if (value is JsonElement element)
        {
            return element.ValueKind == JsonValueKind.Number && element.TryGetInt64(out id)
                || long.TryParse(element.ToString(), out id);
        }
        return long.TryParse(value?.ToString(), out id);
    }

    /// <summary>
    /// Checks "value" first, then "ID". Returning 0 when neither parses makes CreateAsync skip body
    /// verification.
    /// </summary>
    private static long CreatedItemId(IReadOnlyDictionary<string, object?> response)
    {
        if (response.TryGetValue("value", out object? value) && long.TryParse(value?.ToString(), out long id)) return id;
        if (response.TryGetValue("ID", out value) && long.TryParse(value?.ToString(), out id)) return id;
        return 0;
    }
}
