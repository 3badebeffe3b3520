/*
 * Exposes listing, creating, updating and deleting of signatures over a backend client, and
 * returns result dictionaries instead of throwing. Each write first checks the tool access policy.
 * It then resolves signatures and groups from freshly fetched lists and turns the tool's content
 * into backend fields through ToChanges. Afterwards it reads the stored record back to report any
 * field that did not take effect. Updates and deletes of an existing signature run through a
 * MasterDataLock keyed on its id. Any exception becomes a result naming the tool, with a retry
 * hint.
 */
using Greyhound.Mcp.Client;
using Greyhound.Mcp.GreyhoundLib.Signatures;
using Greyhound.Mcp.Server;
using System.Text.Json;


namespace Greyhound.Mcp.Services;


/// <summary>
/// Signature administration: list, create, update and delete.
/// A signature carries a name, content parts (HTML and plain text), kinds and
/// group assignments.
/// </summary>
public sealed class SignatureAdministrationService
{
  private readonly ISignatureAdministrationClient _client;

  private readonly ToolAccessPolicy _policy;

  private const string Label = "Signatur";

  /// <summary>
  /// Wraps edits and deletes in the backend's lock and unlock calls for one id; the lambdas read
  /// _client when they are invoked, not when the lock is built.
  /// </summary>
  private readonly MasterDataLock _signatureLock;

  public SignatureAdministrationService(ISignatureAdministrationClient client,

   ToolAccessPolicy policy)
  {
    _client = client;

    _policy = policy;

    _signatureLock = new MasterDataLock(

     (id, token) => _client.Signature.LockAsync(id, token),

     (id, token) => _client.Signature.UnlockAsync(id, token)
    );
  }

  /// <summary>
  /// Read-only and therefore never policy-gated. query does a
  /// case-insensitive name match.
  /// </summary>
  public async Task<IReadOnlyDictionary<string, object?>> ListSignaturesAsync(
    string? query, bool includeContent,
    CancellationToken cancellationToken = default)
  {
    // Every failure, including argument checks and backend errors, is turned into a result
    // dictionary by ConvertException rather than propagating.
    try
    {
      // Groups are loaded first so Summary can turn each signature's stored group assignments into
      // readable descriptions.
      IReadOnlyList<AssignmentDefinition> groups = await ListGroupsAsync(cancellationToken);

      var entries = await BackendResponse.RawAsync<IReadOnlyList<RpcSignature>>(

       _client.Signature.GetListAsync(true, cancellationToken));


      // A blank or whitespace-only query means no filter; otherwise it is trimmed, so " Sales "
      // matches any name containing "Sales" in any letter case.
      if (string.IsNullOrWhiteSpace(query))

        query = null;

      else

        query = query.Trim();

      // A signature without a Name is compared as an empty string, so it appears only when no
      // query filter is active.
      var signatures = MasterDataReferences.ListEntries(entries)

        .Select(BackendResponse.AsDictionary)

        .Where(signature =>

         query is null || (MasterDataPayload.Text(signature, "Name")

         ?? string.Empty).Contains(query,

         StringComparison.OrdinalIgnoreCase))

        .Select(signature => WithContent(

         Summary(signature, groups), signature, includeContent)).ToArray();


      return new Dictionary<string, object?>

      {

        ["count"] = signatures.Length,

        ["signatures"] = signatures
      };
    }
    catch (Exception exception)
    {
      return ServiceExecutionRules.ConvertException(

       "list_signatures", exception,

       "Retry; if it keeps failing, check the GREYHOUND connection."
      );
    }
  }

  /// <summary>
  /// Creates a signature. Same-name duplicates are refused unless
  /// createAnyway.
  /// </summary>
  public async Task<IReadOnlyDictionary<string, object?>> CreateSignatureAsync(

   string name, SignatureContent content, bool createAnyway,
   CancellationToken cancellationToken = default)
  {
    // The policy is checked before any backend call, and a refusal is returned unchanged.
    var policyRefusal = ServiceExecutionRules.CheckPolicy(

     _policy, "create_signature", sendRequested: false
    );


    if (policyRefusal is not null)
    {
      return policyRefusal;
    }

    try
    {
      {
        // Validation sits inside the try, so a rejected argument becomes a result dictionary like
        // any other failure.
        ServiceExecutionRules.RequireNonEmpty(name, nameof(name));

        // Content is mandatory on create, whereas an update may omit it.
        ServiceExecutionRules.RequireNonEmpty(

         content.Content, "content"
        );
      }

      IReadOnlyList<AssignmentDefinition> signatures = await ListSignatureEntriesAsync(

       cancellationToken
      );


      // The last argument is null because no existing record must be excluded; the update path
      // passes the signature's own id there.
      AssignmentDefinition[] duplicates = MasterDataReferences.SameLevel(

       signatures, name, null, null
      );


      // With createAnyway set, found duplicates are ignored and creation proceeds.
      if (duplicates.Length > 0 && !createAnyway)
      {
        return MasterDataResults.DuplicateFound(
          "signature", duplicates.Select(MasterDataResults.Summary)
        );
      }

      IReadOnlyList<AssignmentDefinition> groups = await ListGroupsAsync(cancellationToken);

      // The payload holds only the fields the caller supplied, so without kinds Number returns
      // null and the group defaults are checked against 0.
      Dictionary<string, object?> payload = ToChanges(content, groups);

      if (content.Groups is not null)

        GroupAssignments.RequireDefaultsWithinKinds(content.Groups,

         MasterDataPayload.Number(payload, "Kinds") ?? 0
        );

      /**
       * Not in the create interface: a native signature, attached to no
       * workspace, without plugin synchronisation.
       */
      payload["Name"] = name.Trim();

      payload["WorkSpace"] = 0;

      payload["Synchronisation"] = 0;


      IReadOnlyDictionary<string, object?> created = await BackendResponse.AsDictionaryAsync<long?>(

       _client.Signature.NewAsync(
        BackendResponse.AsApiPayload(payload), cancellationToken)
      );


      // When the create response carries no id, the new record is located by comparing the list
      // fetched before creation with a refreshed one, matched by name.
      long? id = MasterDataPayload.Id(created);

      if (id is null)

        id = MasterDataReferences.FindCreated(signatures,

         await ListSignatureEntriesAsync(cancellationToken), name,

         null
        );


      if (id is null)
      {
        throw new InvalidOperationException("GREYHOUND accepted the signature creation but returned no ID and the new signature could not be found in the refreshed list.");
      }

      IReadOnlyDictionary<string, object?> stored = await BackendResponse.AsDictionaryAsync<RpcSignature>(

       _client.Signature.GetAsync(id.Value, cancellationToken)
      );


      // Each payload field is compared with the stored record, and mismatches are reported under
      // tool names via FieldName, so HtmlData and TextData both report as content.
      string[] notApplied = MasterDataPayload.NotAppliedOnCreate(

       payload, stored, FieldName
      );


      // A partly applied creation still reports the new id, so the caller can correct the record
      // instead of creating another.
      if (notApplied.Length > 0)
      {
        return MasterDataResults.CreatedIncomplete(

         "create_signature", Label, id.Value, notApplied
        );
      }

      return Describe("created", id.Value, stored, groups);
    }
    catch (Exception exception)
    {
      return ServiceExecutionRules.ConvertException(

       "create_signature", exception,

       "Check the signature values and group references, then retry."
      );
    }
  }

  /// <summary>
  /// Edit of the signature's stored complete record: only name, content,
  /// kinds and groups are replaced, everything else stays as stored.
  /// Omitted fields change nothing; groups replace the complete assignment
  /// list.
  /// </summary>
  public async Task<IReadOnlyDictionary<string, object?>> UpdateSignatureAsync(

   object? signature, string? name, SignatureContent content,
   CancellationToken cancellationToken = default)
  {
    var policyRefusal = ServiceExecutionRules.CheckPolicy(

     _policy, "update_signature", sendRequested: false
    );


    if (policyRefusal is not null)
    {
      return policyRefusal;
    }

    // When nothing is requested, the method returns after the policy check without any backend
    // call.
    if (name is null && content.IsEmpty)

      return MasterDataResults.NothingToChange(

       "update_signature", "name, content, kinds or groups"
      );


    try
    {
      {
        if (name is not null)

          ServiceExecutionRules.RequireNonEmpty(name, nameof(name));
      }

      IReadOnlyList<AssignmentDefinition> signatures = await ListSignatureEntriesAsync(

       cancellationToken
      );


      // Resolve turns the caller's reference into an id using the list just fetched.
      long id = MasterDataReferences.Resolve(signature, signatures, Label);

      // The name check excludes the signature's own id, so keeping the current name is not a
      // conflict; without a new name the check is skipped.
      AssignmentDefinition[] duplicates = name is null

       ? Array.Empty<AssignmentDefinition>()
       : MasterDataReferences.SameLevel(signatures, name, null, id);


      if (duplicates.Length > 0)
      {
        return MasterDataResults.Duplicate(
          "update_signature",
          $"Es gibt bereits eine Signatur '{name!.Trim()}'.",
          duplicates.Select(MasterDataResults.Summary)
        );
      }

      IReadOnlyList<AssignmentDefinition> groups = await ListGroupsAsync(cancellationToken);

      var changes = ToChanges(content, groups);


      if (name is not null)

        changes["Name"] = name.Trim();


      if (content.Groups is not null)
      {
        // The stored record is fetched only when groups are replaced, both as the kinds fallback
        // and as the source for KeepSystemDefault.
        IReadOnlyDictionary<string, object?> stored =

         await BackendResponse.AsDictionaryAsync<RpcSignature>(

         _client.Signature.GetAsync(id, cancellationToken)
        );


        // The kinds mask used is the requested one, else the stored one, else 0; for example, a
        // request with only groups and stored Kinds 3 is checked against 3.
        GroupAssignments.RequireDefaultsWithinKinds(content.Groups,

         MasterDataPayload.Number(changes, "Kinds")

         ?? MasterDataPayload.Number(stored, "Kinds") ?? 0
        );


        // This overwrites the Groups value ToChanges already set, adding KeepSystemDefault's
        // handling of the stored assignment list.
        changes["Groups"] =

         GroupAssignments.KeepSystemDefault(GroupAssignments.ToBackend(

          content.Groups, groups), stored.GetValueOrDefault("Groups")
         );
      }

      // The read-merge-write runs while the lock is held; the returned unlock error text is
      // carried into the result as a warning instead of failing the update.
      string? unlockError = await _signatureLock.EditAsync(id,

        async () =>
        {
          // The record is reread inside the lock, so the merge starts from its state while locked
          // rather than from any earlier read.
          IReadOnlyDictionary<string, object?> current =

           await BackendResponse.AsDictionaryAsync<RpcSignature>(

           _client.Signature.GetAsync(id, cancellationToken)
          );


          // Merge lays the changes over the current record, with ReadOnlyFields kept as stored.
          await _client.Signature.PutAsync(

           BackendResponse.AsApiPayload(MasterDataPayload.Merge(current, changes,

           ReadOnlyFields)), cancellationToken
          );
        }
      );


      // A fresh read after the lock is released shows what the backend actually kept.
      IReadOnlyDictionary<string, object?> applied =

       await BackendResponse.AsDictionaryAsync<RpcSignature>(

       _client.Signature.GetAsync(id, cancellationToken)
      );


      string[] notApplied = MasterDataPayload.NotApplied(

       changes, applied, FieldName
      );


      if (notApplied.Length > 0)
      {
        return MasterDataResults.NotApplied("update_signature", Label, id,

         notApplied, unlockError
        );
      }

      Dictionary<string, object?> result = Describe(

       "updated", id, applied, groups
      );


      // Backend keys are mapped to tool names and deduplicated, so a content change touching
      // HtmlData and TextData lists "content" once.
      result["updated_fields"] = changes.Keys.Select(FieldName)

       .Distinct(StringComparer.Ordinal).ToArray();


      return MasterDataResults.WithUnlockWarning(result, unlockError);
    }
    catch (Exception exception)
    {
      return ServiceExecutionRules.ConvertException(

       "update_signature", exception,

       "Check the signature reference and values, then retry."
      );
    }
  }

  /// <summary>
  /// Resolves the reference, deletes under the lock, then confirms the deletion by checking that
  /// the id is gone from a refreshed list.
  /// </summary>
  public async Task<IReadOnlyDictionary<string, object?>> DeleteSignatureAsync(

   object? signature, CancellationToken cancellationToken = default)
  {
    var policyRefusal = ServiceExecutionRules.CheckPolicy(

     _policy, "delete_signature", sendRequested: false
    );


    if (policyRefusal is not null)
    {
      return policyRefusal;
    }

    try
    {
      IReadOnlyList<AssignmentDefinition> signatures = await ListSignatureEntriesAsync(

       cancellationToken
      );


      long id = MasterDataReferences.Resolve(signature, signatures, Label);

      // The entry's name is captured before deletion for the result; Single throws unless exactly
      // one entry has this id.
      AssignmentDefinition current = signatures.Single(entry => entry.Id == id);


      await _signatureLock.DeleteAsync(id,

        () => _client.Signature.DeleteAsync(id, cancellationToken));


      IReadOnlyList<AssignmentDefinition> after = await ListSignatureEntriesAsync(cancellationToken);


      // Success is judged by the refreshed list, not by the delete call alone, so a silently
      // ignored delete is reported as not performed.
      if (after.Any(entry => entry.Id == id))
      {
        return MasterDataResults.DeleteNotPerformed(

         "delete_signature", Label, id
        );
      }

      return new Dictionary<string, object?>
      {

        ["ok"] = true,

        ["status"] = "deleted",

        ["type"] = "signature",

        ["id"] = id,

        ["name"] = current.Name
      };
    }
    catch (Exception exception)
    {
      return ServiceExecutionRules.ConvertException(

       "delete_signature", exception,

       "Check the signature reference, then retry."
      );
    }
  }

  /// <summary>
  /// Only non-null parts of the content become backend fields, so omitted fields leave the stored
  /// values untouched in the update merge.
  /// </summary>
  private static Dictionary<string, object?> ToChanges(SignatureContent content,

   IReadOnlyList<AssignmentDefinition> groups)
  {
    var changes = new Dictionary<string, object?>(StringComparer.Ordinal);
    if (content.Content is not null)
    {
      // One content value is split into the separate HTML and plain-text fields the backend
      // stores.
      ContentParts parts = ContentParts.From(content.Content);

      changes["HtmlData"] = parts.Html;

      changes["TextData"] = parts.Text;
    }

    // Kind names become a single numeric mask; Summary converts it back to names with ToNames.
    if (content.Kinds is not null)

      changes["Kinds"] = AdministrationValueLists.Kinds.ToMask(

       content.Kinds);


    if (content.Groups is not null)

      changes["Groups"] = GroupAssignments.ToBackend(

       content.Groups, groups);


    return changes;
  }

  /// <summary>
  /// Builds the compact view; a missing Kinds value is read as 0 before conversion to names.
  /// </summary>
  private static Dictionary<string, object?> Summary(

   IReadOnlyDictionary<string, object?> signature,
   IReadOnlyList<AssignmentDefinition> groups)
  {
    /**
     * The large content is requested separately — a directory page must not
     * carry every signature's full HTML in a default call.
     */
    return new Dictionary<string, object?>
    {

      ["id"] = MasterDataPayload.Number(signature, "ID"),

      ["name"] = MasterDataPayload.Text(signature, "Name"),

      ["kinds"] = AdministrationValueLists.Kinds.ToNames(

       MasterDataPayload.Number(signature, "Kinds") ?? 0),

      ["groups"] = GroupAssignments.Describe(

       signature.GetValueOrDefault("Groups"), groups)
    };
  }

  /// <summary>
  /// Adds the large content only on explicit request — a directory page must
  /// not carry every signature's full HTML in a default call.
  /// </summary>
  private static Dictionary<string, object?> WithContent(

   Dictionary<string, object?> summary,
   IReadOnlyDictionary<string, object?> signature, bool includeContent)
  {
    if (includeContent)

      summary["content"] = ContentParts.Stored(signature, string.Empty);


    return summary;
  }

  /// <summary>
  /// Describe adds ok, status and type, then copies the Summary fields over them.
  /// </summary>
  private static Dictionary<string, object?> Describe(string status, long id,

   IReadOnlyDictionary<string, object?> signature,
   IReadOnlyList<AssignmentDefinition> groups)
  {
    var result = new Dictionary<string, object?>

    {

      ["ok"] = true,

      ["status"] = status,

      ["type"] = "signature"
    };


    foreach (KeyValuePair<string, object?> pair in Summary(signature, groups))
    {
      result[pair.Key] = pair.Value;
    }

    // Set last from the argument, so it replaces the ID value Summary read from the record.
    result["id"] = id;

    return result;
  }

  /// <summary>Tool field name for a backend field.</summary>
  private static string FieldName(string key) => key switch
  {
    "Name" => "name",

    "HtmlData" => "content",

    "TextData" => "content",

    "Kinds" => "kinds",

    "Groups" => "groups",

    _ => key
  };

  /// <summary>
  /// Passes null to GetListAsync, whereas the public listing passes true.
  /// </summary>
  private async Task<IReadOnlyList<AssignmentDefinition>> ListSignatureEntriesAsync(

   CancellationToken cancellationToken)
  {
    return MasterDataReferences.ToDefinitions(await BackendResponse.RawAsync<

     IReadOnlyList<RpcSignature>>(_client.Signature.GetListAsync(

     null, cancellationToken)));
  }

  private async Task<IReadOnlyList<AssignmentDefinition>> ListGroupsAsync(

   CancellationToken cancellationToken)
  {
    /**
     * Complete, never a paged subset.
     */
    return MasterDataReferences.ToDefinitions(await BackendResponse.RawAsync<

     IReadOnlyList<Greyhound.Mcp.GreyhoundLib.Groups.RpcGroup>>(

     _client.Group.GetCompleteListAsync(null, cancellationToken)));
  }

  /// <summary>
  /// Server-managed fields a signature's stored complete record carries and
  /// that a resubmission must not overwrite — the creation and modification
  /// instants.
  /// </summary>
  private static readonly string[] ReadOnlyFields =
  [
    "Created", "Modified"

  ];
}
