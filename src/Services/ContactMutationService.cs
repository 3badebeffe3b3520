/*
 * Turns tool requests into GREYHOUND contact items and creates, updates or deletes them through
 * the contact and lock clients, after a policy check that can return a blocking payload instead.
 * Creation builds a fresh item dictionary holding a Properties.Contact map and a ComLinks list.
 * Update and delete lock the item, read it back, confirm it is a contact, and release the lock in
 * a finally block. An update edits the item as a mutable JSON tree: supplied scalars are
 * overwritten, cleared fields are removed, requested communication kinds are replaced and the
 * Subject is rebuilt before the whole item is PUT back. Validation helpers throw
 * ArgumentException, which each public method turns into an error payload, except for the item-ID
 * check that runs before the try.
 */
namespace Greyhound.Mcp.Services;

using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Enrichment;
using Greyhound.Mcp.GreyhoundLib.Items;
using Greyhound.Mcp.Server;

/// <summary>Handles contact creation, update, and deletion.</summary>
public sealed class ContactMutationService
{
  /// <summary>
  /// Client for creating, reading, writing and deleting items; every backend call except locking
  /// goes through it.
  /// </summary>
  private IContactMutationClient contacts;
  /// <summary>
  /// Lock client used by update and delete to hold the item for the length of the read-modify-write
  /// or delete.
  /// </summary>
  private IItemLockClient locks;
  /// <summary>
  /// Policy consulted first by each public method; a non-null result from CheckPolicy is returned
  /// unchanged.
  /// </summary>
  private ToolAccessPolicy policy;
  /// <summary>
  /// Catalog used by ResolveGroup to turn a group name or ID into a numeric group reference.
  /// </summary>
  private readonly ReferenceCatalogAccessor catalog;

  public ContactMutationService(
    IContactMutationClient contactClient,
    IItemLockClient lockClient,
    ToolAccessPolicy policy,
    ReferenceCatalogAccessor? catalog = null)
  {
    this.contacts = contactClient; this.locks = lockClient; this.policy = policy;
    // When no catalog is injected, a default accessor is created, so ResolveGroup never sees a
    // null catalog.
    this.catalog = catalog ?? new ReferenceCatalogAccessor();
  }

  /// <summary>Creates a contact from structured input.</summary>
  public async Task<IReadOnlyDictionary<string, object?>> CreateContactAsync(
    CreateContactRequest request,
    CancellationToken cancellationToken = default)
  {
    var blocked = ServiceExecutionRules.CheckPolicy(this.policy, "create_contact", sendRequested: false);
    if (blocked is not null) return blocked;

    try
    {
      // All validation runs before any backend call, so a bad request fails without creating
      // anything.
      ValidateIdentity(request.Firstname, request.Lastname, request.Company);
      ValidateBirthday(request.Birthday); ValidateUrl(request.Url);
      ValidateChannels(request.Emails, request.Phones, request.MobileNumbers, request.Faxes, request.Addresses);
      // ResolveGroup throws for an unknown or non-positive group, and the catch below turns that
      // into an error payload.
      var groupId = this.ResolveGroup(request.Group);
      var contact = BuildContact(request);
      // ValidateIdentity has already run, so BuildSubject always has at least one non-blank name
      // part to work with.
      var subject = BuildSubject(request.Firstname, request.Lastname, request.Company);
      var itemValues = new Dictionary<string, object?>(StringComparer.Ordinal)
      {
        ["Kind"] = (int)RpcItemKind.Contact,
        ["State"] = (int)RpcItemState.New,
        ["Priority"] = (int)RpcItemPriority.Normal,
        ["GroupRef"] = groupId,
        ["Subject"] = subject,
        ["Properties"] = new Dictionary<string, object?> { ["Contact"] = contact }
      };
      // The item is created unlocked, so no unlock call is needed after creation.
      var response = await BackendResponse
        .AsDictionaryAsync<long?>(this.contacts.Item.NewAsync(
          BackendResponse.AsApiPayload(itemValues), createLocked: false, cancellationToken));
      // A backend error payload is passed back to the caller unchanged.
      if (response.ContainsKey("error")) return response;
      // If no usable ID comes back, ResponseId throws, and the catch converts that into an error
      // payload even though the backend call returned.
      var itemId = ResponseId(response);
      return MutationResult.Success(response, new[] { itemId }, new[]
      {
        new KeyValuePair<string, object?>("kind", "contact"),
        new KeyValuePair<string, object?>("name", subject)
      });
    }
    catch (Exception exception)
    {
      return ServiceExecutionRules.ConvertException(
        "create_contact", exception, "Check the contact fields and group, then retry.");
    }
  }

  /// <summary>Updates contact fields. Unspecified scalar fields are left untouched;
  /// <c>clear_fields</c> removes a known field, including nested submessages such as <c>Birthday</c>.
  /// PUT sends the complete item without its lock data, and the item is always unlocked afterwards. The nested
  /// ComLinks are rebuilt only when at least one communication collection was requested; omitting all collections
  /// leaves the existing communication links exactly as they are.</summary>
  public async Task<IReadOnlyDictionary<string, object?>> UpdateContactAsync(
    UpdateContactRequest request,
    CancellationToken cancellationToken = default)
  {
    // This check sits outside the try, so an invalid ID throws to the caller instead of becoming
    // an error payload.
    ServiceExecutionRules.RequirePositiveItemId(request.ContactId);
    var blocked = ServiceExecutionRules.CheckPolicy(this.policy, "update_contact", sendRequested: false);
    if (blocked is not null) return blocked;

    try
    {
      ValidateBirthday(request.Birthday);
      ValidateUrl(request.Url);
      ValidateChannels(request.Emails, request.Phones, request.MobileNumbers, request.Faxes, request.Addresses);
      // Identity is not validated here, because names omitted from an update keep their stored
      // values; it is checked after the merge.
      ValidateClearFields(request);
      // Validation finishes before locking, so a rejected request never takes a lock.
      await BackendResponse
        .AsDictionaryAsync<object?>(this.locks.Item.LockAsync(request.ContactId, cancellationToken));
      try
      {
        var current = await BackendResponse
          .AsNormalizedDictionaryAsync<RpcDetailedItem>(
            this.contacts.Item.GetAsync(request.ContactId, markAsReading: false, cancellationToken));
        // The item is copied into a JsonObject so nested Properties and ComLinks can be edited in
        // place.
        var item = ToJsonObject(current);
        // A wrong item kind throws while the lock is held, and the finally block still unlocks it.
        EnsureContact(item, request.ContactId);
        ApplyUpdate(item, request);
        // The backend keeps "full name (company)" in the item Subject and does not re-sync it from
        // Properties.Contact when the lock is released, so rebuild it (same convention as create_contact).
        var contactProperties = ContactProperties(item);
        var firstname = Text(contactProperties, "Firstname");
        var lastname = Text(contactProperties, "Lastname");
        var company = Text(contactProperties, "Company");
        // Checking the merged values catches clear_fields that would blank every name, for example
        // clearing "company" on a contact that has only a company; the throw happens before the
        // PUT.
        ValidateIdentity(firstname, lastname, company);
        item["Subject"] = BuildSubject(firstname, lastname, company);
        // The lock is released separately after the update, so the lock data is not sent with the item.
        item.Remove("LockData");
        var response = await BackendResponse
          .AsDictionaryAsync<object?>(this.contacts.Item.PutAsync(
            BackendResponse.AsApiPayload(ToDictionary(item)), cancellationToken));
        // processing_lock_may_persist and a 90-second retry_after_seconds are always included in a
        // successful update result.
        return MutationResult.Success(response, new[] { request.ContactId }, new[]
        {
          new KeyValuePair<string, object?>("kind", "contact"),
          new KeyValuePair<string, object?>("updated_fields", UpdatedFields(request)),
          new KeyValuePair<string, object?>("processing_lock_may_persist", true),
          new KeyValuePair<string, object?>("retry_after_seconds", 90)
        });
      }
      finally
      {
        // The lock is released after every update attempt.
        await BackendResponse.AsDictionaryAsync<object?>(this.locks.Item.UnlockAsync(request.ContactId, CancellationToken.None));
      }
    }
    catch (Exception exception)
    {
      return ServiceExecutionRules.ConvertException(
        "update_contact", exception, "Check the contact ID and fields, then retry.");
    }
  }

  /// <summary>Deletes a contact after verifying that the item is a contact.</summary>
  public async Task<IReadOnlyDictionary<string, object?>> DeleteContactAsync(
    long contactId,
    CancellationToken cancellationToken = default)
  {
    // As in update, this throws outside the try and is not converted into a payload.
    ServiceExecutionRules.RequirePositiveItemId(contactId);
    var blocked = ServiceExecutionRules.CheckPolicy(this.policy, "delete_contact", sendRequested: false);
    if (blocked is not null) return blocked;

    try
    {
      await BackendResponse
        .AsDictionaryAsync<object?>(this.locks.Item.LockAsync(contactId, cancellationToken));
      try
      {
        var current = await BackendResponse
          .AsNormalizedDictionaryAsync<RpcDetailedItem>(
            this.contacts.Item.GetAsync(contactId, markAsReading: false, cancellationToken));
        // Only the kind check uses this read; a non-contact item throws before DeleteAsync is
        // called.
        EnsureContact(ToJsonObject(current), contactId);
        var response = await BackendResponse
          .AsDictionaryAsync<object?>(this.contacts.Item.DeleteAsync(contactId, cancellationToken));
        if (response.ContainsKey("error")) return response;
        // GREYHOUND can accept a delete without removing the item (for example when permanent deletion is
        // disabled server-side) and the backend reports this with an HTTP 200 and no "error" field. Reading
        // the item back is the only way to tell a real deletion from that silent no-op.
        var afterDelete = await this.ReadAfterDeleteAsync(contactId, cancellationToken);
        if (afterDelete is null)
        {
          return MutationResult.Success(response, new[] { contactId }, new[]
          {
            new KeyValuePair<string, object?>("kind", "contact"),
            new KeyValuePair<string, object?>("permanently_deleted", true)
          });
        }
        // A missing or unparsable Flags value counts as 0, so that read-back falls through to the
        // not-deleted failure below.
        var flags = FlagsValue(afterDelete);
        if ((flags & ItemFlags.Mask["deleted"]) != 0L)
        {
          // The backend could not hard-delete and moved the item to the trash instead; report that plainly.
          return MutationResult.Success(response, new[] { contactId }, new[]
          {
            new KeyValuePair<string, object?>("kind", "contact"),
            new KeyValuePair<string, object?>("permanently_deleted", false),
            new KeyValuePair<string, object?>("moved_to_trash", true),
            new KeyValuePair<string, object?>(
              "note", "GREYHOUND hat den Kontakt nur in den Papierkorb verschoben (endgültiges Löschen ist auf dem Server deaktiviert).")
          });
        }
        // Third outcome: the item is still readable and carries no deleted flag, so a payload with
        // error "delete_not_performed" is returned instead of success.
        var failure = ErrorPayloads.General(
          "delete_contact",
          $"Contact {contactId} was not deleted: GREYHOUND reported success, but the contact still exists unchanged." +
          " Permanent deletion is probably disabled on the server.",
          "Tell the user the contact still exists. Ask an administrator to allow permanent deletion," +
          " or move the contact to the trash with set_item_trash.");
        failure["error"] = "delete_not_performed";
        failure["item_id"] = contactId;
        failure["permanently_deleted"] = false;
        return failure;
      }
      finally
      {
        await BackendResponse.AsDictionaryAsync<object?>(this.locks.Item.UnlockAsync(contactId, CancellationToken.None));
      }
    }
    catch (Exception exception)
    {
      return ServiceExecutionRules.ConvertException(
        "delete_contact", exception, "Verify the contact ID and explicit deletion approval, then retry.");
    }
  }

  /// <summary>
  /// Builds the Properties.Contact map for a new item. Blank or whitespace-only strings are left
  /// out entirely instead of being stored as empty values, and stored strings are trimmed.
  /// </summary>
  private static Dictionary<string, object?> BuildContact(CreateContactRequest request)
  {
    var normalized = new Dictionary<string, object?>(StringComparer.Ordinal);
    Add(normalized, "Firstname", request.Firstname); Add(normalized, "Lastname", request.Lastname);
    Add(normalized, "Company", request.Company); Add(normalized, "Salutation", request.Salutation);
    Add(normalized, "Title", request.Title);
    // The birthday string was already checked by ValidateBirthday, so ParseExact inside
    // BirthdayTimestamp cannot fail here.
    if (request.Birthday is not null) normalized["Birthday"] = BirthdayTimestamp(request.Birthday);
    Add(normalized, "Url", request.Url);
    var links = BuildAllLinks(
      request.Emails, request.Phones, request.MobileNumbers, request.Faxes, request.Addresses);
    // ComLinks is added only when at least one channel or address was given.
    if (links.Count > 0) normalized["ComLinks"] = links;
    return normalized;
  }

  /// <summary>
  /// Merges an update request into the fetched item. A null request value means "leave as is". A
  /// non-null value, even an empty or whitespace-only string, is written trimmed through
  /// SetIfSupplied.
  /// </summary>
  private void ApplyUpdate(JsonObject item, UpdateContactRequest request)
  {
    if (request.Group is not null)
    {
      // When the group changes, GroupName and GroupPath are dropped, so the PUT carries only the
      // new GroupRef and not the old group's name and path.
      item["GroupRef"] = this.ResolveGroup(request.Group);
      item.Remove("GroupName");
      item.Remove("GroupPath");
    }
    var contact = ContactProperties(item);
    SetIfSupplied(contact, "Firstname", request.Firstname); SetIfSupplied(contact, "Lastname", request.Lastname);
    SetIfSupplied(contact, "Company", request.Company); SetIfSupplied(contact, "Salutation", request.Salutation);
    SetIfSupplied(contact, "Title", request.Title);
    if (request.Birthday is not null) contact["Birthday"] = BirthdayTimestamp(request.Birthday);
    SetIfSupplied(contact, "Url", request.Url);
    // ValidateClearFields has already rejected unknown names, so the ScalarFields lookup cannot
    // miss; a field that is already absent is simply not removed.
    foreach (var field in request.ClearFields ?? [])
      contact.Remove(ScalarFields[field]);
    // Keys are the link kinds the code uses: 0 emails, 1 faxes, 2 addresses, 3 phones, 4 mobile
    // numbers. A kind is present only when its collection was non-null.
    var replacements = new Dictionary<int, JsonArray>();
    AddReplacement(replacements, 0, request.Emails);
    AddReplacement(replacements, 3, request.Phones);
    AddReplacement(replacements, 4, request.MobileNumbers);
    AddReplacement(replacements, 1, request.Faxes);
    AddAddressReplacement(replacements, request.Addresses);
    if (replacements.Count == 0) return;

    // A rebuilt collection retains links for untouched kinds and replaces only the explicitly requested kinds.
    var current = contact["ComLinks"] as JsonArray ?? new JsonArray();
    var rebuilt = new JsonArray();
    foreach (var link in current)
    {
      var kind = link?["Kind"]?.GetValue<int?>();
      // Links with no Kind, or of a kind not being replaced, keep their original relative order.
      if (kind is null || !replacements.ContainsKey(kind.Value)) rebuilt.Add(link?.DeepClone());
    }
    // Replacement links go after the kept ones in ascending kind order. For example, existing
    // [email, phone] with new phones gives [email, new phones].
    foreach (var pair in replacements.OrderBy(pair => pair.Key))
      foreach (var link in pair.Value)
        rebuilt.Add(link?.DeepClone());
    contact["ComLinks"] = rebuilt;
  }

  /// <summary>
  /// Collects the links for a new contact in the fixed kind order 0, 3, 4, 1, then address links of
  /// kind 2; null collections add nothing.
  /// </summary>
  private static List<Dictionary<string, object?>> BuildAllLinks(
    IReadOnlyList<ContactChannelInput>? emails, IReadOnlyList<ContactChannelInput>? phones,
    IReadOnlyList<ContactChannelInput>? mobileNumbers, IReadOnlyList<ContactChannelInput>? faxes,
    IReadOnlyList<ContactAddressInput>? addresses)
  {
    var links = new List<Dictionary<string, object?>>();
    AddLinks(links, 0, emails); AddLinks(links, 3, phones); AddLinks(links, 4, mobileNumbers); AddLinks(links, 1, faxes);
    if (addresses is not null) links.AddRange(addresses.Select(AddressLink));
    return links;
  }

  private static void AddLinks(
    List<Dictionary<string, object?>> links, int kind, IReadOnlyList<ContactChannelInput>? values)
  {
    if (values is null) return;
    // Value is trimmed but Category is only mapped, so ValidateChannels must have run first to
    // reject blank values and unknown categories.
    links.AddRange(values.Select(value => new Dictionary<string, object?>
    {
      ["Kind"] = kind, ["Category"] = CategoryValue(value.Category),
      ["Preferred"] = value.Preferred, ["Text"] = value.Value.Trim()
    }));
  }

  /// <summary>
  /// Builds an address link (kind 2) that carries both a one-line Text and the structured Address
  /// map, with blank parts stored as null.
  /// </summary>
  private static Dictionary<string, object?> AddressLink(ContactAddressInput value) => new()
  {
    ["Kind"] = 2, ["Category"] = CategoryValue(value.Category), ["Text"] = AddressText(value),
    ["Preferred"] = value.Preferred,
    ["Address"] = new Dictionary<string, object?>(StringComparer.Ordinal)
    {
      ["Street"] = Trim(value.Street), ["Supplement"] = Trim(value.Supplement),
      ["PostalCode"] = Trim(value.PostalCode), ["City"] = Trim(value.City),
      ["State"] = Trim(value.State), ["Country"] = Trim(value.Country),
      ["HouseNumber"] = Trim(value.HouseNumber)
    }
  };

  /// <summary>
  /// Formats the one-line address text. For example, Street "A", HouseNumber "5", City "B" and
  /// everything else blank gives "A 5, B"; blank parts and their separators are skipped.
  /// </summary>
  private static string AddressText(ContactAddressInput value)
  {
    var street = Join(" ", value.Street, value.HouseNumber);
    var cityLine = Join(" ", value.PostalCode, value.City);
    return Join(", ", street, value.Supplement, cityLine, value.State, value.Country);
  }

  /// <summary>
  /// Joins only the non-blank values, trimmed, so no doubled or trailing separators appear.
  /// </summary>
  private static string Join(string separator, params string?[] values)
    => string.Join(separator, values.Where(value => !string.IsNullOrWhiteSpace(value))
      .Select(value => value!.Trim()));
  /// <summary>
  /// Turns blank input into null instead of an empty string, which keeps the address map free of
  /// whitespace-only values.
  /// </summary>
  private static string? Trim(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

  /// <summary>
  /// Builds links with the same shape as creation uses and converts them into a JsonArray, so they
  /// can be merged into the JSON tree.
  /// </summary>
  private static void AddReplacement(
    Dictionary<int, JsonArray> replacements, int kind, IReadOnlyList<ContactChannelInput>? values)
  {
    if (values is null) return;
    var links = new List<Dictionary<string, object?>>();
    AddLinks(links, kind, values);
    // Assigning by key means a kind appears once in replacements even when this is called again.
    replacements[kind] = JsonSerializer.SerializeToNode(links)!.AsArray();
  }

  private static void AddAddressReplacement(
    Dictionary<int, JsonArray> replacements, IReadOnlyList<ContactAddressInput>? values)
  {
    if (values is null) return;
    // Addresses are always stored under kind 2, the same kind AddressLink writes.
    replacements[2] = JsonSerializer.SerializeToNode(values.Select(AddressLink).ToArray())!.AsArray();
  }

  /// <summary>
  /// Checks relies on argument position: the first four entries are treated as channel lists and
  /// only the last as the address list, so callers must pass addresses last. Null entries are
  /// skipped by OfType.
  /// </summary>
  private static void ValidateChannels(params object?[] collections)
  {
    foreach (var collection in collections.Take(4).OfType<IReadOnlyList<ContactChannelInput>>())
    {
      if (collection.Any(channel => string.IsNullOrWhiteSpace(channel.Value)))
        throw new ArgumentException("Communication channel values must not be empty.");
      if (collection.Count(channel => channel.Preferred) > 1)
        throw new ArgumentException("Only one preferred value is allowed per communication channel type.");
      // CategoryValue is called only so that it throws for an unknown category; its result is
      // discarded.
      foreach (var channel in collection) CategoryValue(channel.Category);
    }
    if (collections.LastOrDefault() is IReadOnlyList<ContactAddressInput> addresses)
    {
      if (addresses.Count(address => address.Preferred) > 1)
        throw new ArgumentException("Only one preferred address is allowed.");
      foreach (var address in addresses)
      {
        CategoryValue(address.Category);
        string?[] fields = [
          address.Street, address.HouseNumber, address.PostalCode,
          address.City, address.State, address.Country, address.Supplement
        ];
        // An address with every field blank is rejected, because it would produce an empty Text
        // and an all-null Address map.
        if (fields.All(string.IsNullOrWhiteSpace))
          throw new ArgumentException("Each address must contain at least one address field.");
      }
    }
  }

  /// <summary>
  /// Rejects unknown clear_fields names and any field that is both supplied and cleared. Matching
  /// ignores case, so "Birthday" and "birthday" are the same field.
  /// </summary>
  private static void ValidateClearFields(UpdateContactRequest request)
  {
    var supplied = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase)
    {
      ["firstname"] = request.Firstname, ["lastname"] = request.Lastname, ["company"] = request.Company,
      ["salutation"] = request.Salutation, ["title"] = request.Title, ["birthday"] = request.Birthday,
      ["url"] = request.Url
    };
    foreach (var field in request.ClearFields ?? [])
    {
      if (!ScalarFields.ContainsKey(field))
        throw new ArgumentException($"Unsupported clear field '{field}'.");
      // The supplied dictionary has the same keys as ScalarFields, so this lookup cannot miss once
      // the check above has passed.
      if (supplied[field] is not null)
        throw new ArgumentException($"Field '{field}' cannot be supplied and cleared in the same request.");
    }
  }

  private static void ValidateIdentity(string? firstname, string? lastname, string? company)
  {
    // Whitespace-only values count as missing, matching how BuildSubject and Add skip them.
    if (new[] { firstname, lastname, company }.All(string.IsNullOrWhiteSpace))
      throw new ArgumentException("At least one of firstname, lastname, or company is required.");
  }
  private static void ValidateBirthday(string? birthday)
  {
    // Only the exact form yyyy-MM-dd is accepted; "2020-2-3" and "2020-02-30" both fail.
    if (birthday is not null && !DateOnly.TryParseExact(birthday, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
      throw new ArgumentException("birthday must use ISO format YYYY-MM-DD.");
  }

  /// <summary>
  /// Stores the date as midnight UTC in Unix seconds. For example, "1970-01-02" becomes 86400, and
  /// dates before 1970 become negative.
  /// </summary>
  private static long BirthdayTimestamp(string birthday) => new DateTimeOffset(
    DateOnly.ParseExact(birthday, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None).ToDateTime(TimeOnly.MinValue),
    TimeSpan.Zero).ToUnixTimeSeconds();

  private static void ValidateUrl(string? url)
  {
    // Relative URIs and schemes other than http or https, such as ftp or mailto, are rejected.
    if (url is not null && (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
      || uri.Scheme is not ("http" or "https")))
      throw new ArgumentException("url must be an absolute HTTP or HTTPS URI.");
  }

  /// <summary>
  /// Whatever the catalog lookup returns is turned into a string and must parse as a long greater
  /// than zero; otherwise ArgumentException names the original input.
  /// </summary>
  private long ResolveGroup(object? group)
  {
    var value = ServiceExecutionRules.ResolveCatalogReference("group", group, this.catalog);
    if (!long.TryParse(value.ToString(), out var id) || id <= 0)
      throw new ArgumentException($"'{group}' is not a valid GREYHOUND group name or ID.");
    return id;
  }

  /// <summary>
  /// Matching ignores case, so "Business" maps to 1; any other text throws.
  /// </summary>
  private static int CategoryValue(string category) => category.ToLowerInvariant() switch
  {
    "none" => 0, "business" => 1, "private" => 2, "invoice" => 3, "supplier" => 4,
    _ => throw new ArgumentException($"Unsupported contact category '{category}'.")
  };

  /// <summary>
  /// Creates Properties and Contact when they are missing and attaches them to the item, so writes
  /// through the returned object always end up in the item. A second call returns the same object.
  /// </summary>
  private static JsonObject ContactProperties(JsonObject item)
  {
    var properties = item["Properties"] as JsonObject ?? [];
    var contact = properties["Contact"] as JsonObject ?? [];
    properties["Contact"] = contact; item["Properties"] = properties;
    return contact;
  }

  /// <summary>Reads the contact back after a delete. Returns null when the item no longer exists.
  /// A GREYHOUND instance configured to deny permanent deletion still answers the delete with a successful
  /// status while leaving the contact intact, so the outcome cannot be taken from the delete response alone.</summary>
  private async Task<IReadOnlyDictionary<string, object?>?> ReadAfterDeleteAsync(
    long contactId, CancellationToken cancellationToken)
  {
    try
    {
      var outcome = await BackendResponse
        .AsNormalizedDictionaryAsync<RpcDetailedItem>(
          this.contacts.Item.GetAsync(contactId, markAsReading: false, cancellationToken));
      // An empty result, an error payload, or a result without Kind all count as the item being
      // gone.
      return outcome.Count == 0 || outcome.ContainsKey("error") || !outcome.ContainsKey("Kind") ? null : outcome;
    }
    catch (HttpRequestException exception) when (exception.StatusCode == System.Net.HttpStatusCode.NotFound)
    {
      // A not-found answer is reported as gone, which yields permanently_deleted true. Any other
      // failure (a timeout, a network error, cancellation) propagates, since it proves nothing.
      return null;
    }
  }

  /// <summary>
  /// Reads Flags as text and parses it with the invariant culture, so the value can be a number or
  /// a numeric string; anything else counts as 0.
  /// </summary>
  private static long FlagsValue(IReadOnlyDictionary<string, object?> item) =>
    long.TryParse(item.GetValueOrDefault("Flags")?.ToString(), NumberStyles.Integer,
      CultureInfo.InvariantCulture, out var flags) ? flags : 0;

  private static void EnsureContact(JsonObject item, long contactId)
  {
    // Only Kind 8 is accepted as a contact; a missing Kind fails the check as well.
    if (item["Kind"]?.GetValue<int?>() != 8)
      throw new ArgumentException($"Item {contactId} is not a contact.");
  }

  /// <summary>
  /// Builds the "full name (company)" subject. For example, ("Ada", null, "Acme") gives "Ada
  /// (Acme)" and (null, null, " Acme ") gives "Acme". Callers must run ValidateIdentity first,
  /// because with all three parts blank, company!.Trim() is reached with no usable company.
  /// </summary>
  private static string BuildSubject(string? firstname, string? lastname, string? company)
  {
    var fullName = string.Join(" ", new[] { firstname, lastname }
      .Where(value => !string.IsNullOrWhiteSpace(value)).Select(value => value!.Trim()));
    return !string.IsNullOrWhiteSpace(fullName) && !string.IsNullOrWhiteSpace(company)
      ? $"{fullName} ({company!.Trim()})"
      : !string.IsNullOrWhiteSpace(fullName) ? fullName : company!.Trim();
  }

  /// <summary>
  /// A missing key or JSON null gives null.
  /// </summary>
  private static string? Text(JsonObject value, string key) => value[key]?.GetValue<string?>();

  /// <summary>
  /// Used at creation, where blank input is omitted rather than stored.
  /// </summary>
  private static void Add(Dictionary<string, object?> values, string key, string? value)
  {
    if (!string.IsNullOrWhiteSpace(value)) values[key] = value.Trim();
  }
  /// <summary>
  /// Used on update, where any non-null value, even whitespace-only, overwrites the stored one
  /// after trimming.
  /// </summary>
  private static void SetIfSupplied(JsonObject values, string key, string? value)
  {
    if (value is not null) values[key] = value.Trim();
  }

  /// <summary>
  /// Round-trips through JSON text so the item becomes a detached, mutable node tree.
  /// </summary>
  private static JsonObject ToJsonObject(IReadOnlyDictionary<string, object?> values) =>
    JsonNode.Parse(JsonSerializer.Serialize(values))!.AsObject();

  /// <summary>
  /// Values come back as JsonElement instances rather than CLR types, which still serialize
  /// unchanged for the PUT.
  /// </summary>
  private static Dictionary<string, object?> ToDictionary(JsonObject value) =>
    JsonSerializer.Deserialize<Dictionary<string, object?>>(value.ToJsonString())!;

  /// <summary>
  /// Keys are tried in order, and the first whose value parses as a long wins, so "value" takes
  /// precedence over any ID key.
  /// </summary>
  private static long ResponseId(IReadOnlyDictionary<string, object?> response)
  {
    foreach (var key in new[] { "value", "ID", "Id", "id" })
      if (response.TryGetValue(key, out var value) && long.TryParse(value?.ToString(), out var id))
        return id;
    throw new InvalidOperationException("GREYHOUND did not return the new contact ID.");
  }

  /// <summary>
  /// Lists the fields in a fixed order, followed by the clear_fields names exactly as given.
  /// Duplicates are then removed ignoring case, so a name supplied twice appears once.
  /// </summary>
  private static string[] UpdatedFields(UpdateContactRequest request)
  {
    var fields = new List<string>();
    if (request.Group is not null) fields.Add("group");
    if (request.Firstname is not null) fields.Add("firstname"); if (request.Lastname is not null) fields.Add("lastname");
    if (request.Company is not null) fields.Add("company"); if (request.Salutation is not null) fields.Add("salutation");
    if (request.Title is not null) fields.Add("title"); if (request.Birthday is not null) fields.Add("birthday");
    if (request.Url is not null) fields.Add("url"); if (request.Emails is not null) fields.Add("emails");
    if (request.Phones is not null) fields.Add("phones"); if (request.MobileNumbers is not null) fields.Add("mobile_numbers");
    if (request.Faxes is not null) fields.Add("faxes"); if (request.Addresses is not null) fields.Add("addresses");
    fields.AddRange(request.ClearFields ?? []);
    return [.. fields.Distinct(StringComparer.OrdinalIgnoreCase)];
  }

  /// <summary>
  /// Maps the lowercase request names accepted in clear_fields to the property keys used in
  /// Properties.Contact. Lookups ignore case.
  /// </summary>
  private static readonly Dictionary<string, string> ScalarFields = new(StringComparer.OrdinalIgnoreCase)
  {
    ["firstname"] = "Firstname", ["lastname"] = "Lastname", ["company"] = "Company",
    ["salutation"] = "Salutation", ["title"] = "Title", ["birthday"] = "Birthday", ["url"] = "Url"
  };
}
