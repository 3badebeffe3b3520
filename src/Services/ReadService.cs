/*
 * Serves the read side of the tool layer: listing, counting and reading items, threads, contacts,
 * correspondence and reminders from a backend client, and shaping the answers into records or
 * dictionaries. Listing, counting, thread lookup by number and address-based correspondence search
 * all go through ListPageAsync. That method reads server paging limits, pages the backend with a
 * mapped filter, de-duplicates by item id, applies any client-side post-filter and reports whether
 * the count is exact or only a lower bound. Single items, thread members, contacts and reminders
 * are fetched as raw JSON, normalized by ToDictionary and enriched through ReadResponseMapper with
 * the caller's detail options and the shared reference catalog. Contact lookups share
 * ContactListAsync, and contact output is assembled in ContactResult. Between calls the service
 * holds nothing but its injected dependencies and static constants.
 */
using System.Collections;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using Greyhound.Mcp.Client;
using Greyhound.Mcp.Configuration;
using Greyhound.Mcp.Enrichment;
using Greyhound.Mcp.GreyhoundLib.Info;
using Greyhound.Mcp.GreyhoundLib.Items;
using Greyhound.Mcp.Server;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Greyhound.Mcp.Services;

/// <summary>
/// Every public method returns Task&lt;object&gt;, which lets a call answer either with its result
/// or with an ErrorPayloads.General payload; only some methods catch errors, and the rest let
/// backend failures propagate. Without an attachment client, attachment post-filtering relies only
/// on attachments already present in the listed items.
/// </summary>
public sealed class ReadService(
    IRawReadEndpointClient client,
    GreyhoundOptions options,
    ReferenceCatalogAccessor catalog,
    ILogger<ReadService>? logger = null,
    IAttachmentClient? attachmentClient = null
) : IReadService
{
    /// <summary>
    /// Page capacity used by ListPageAsync when the filter has no positive Limit, so even unbounded
    /// or exact counts stop after 20,000 matches.
    /// </summary>
    private const int MaxPaginatedItems = 20_000;
    // Upper bound on how many items a client-side post-filter pass will scan. Without it, a
    // post-filtered query on a large database would pull and inspect every item to return a few.
    internal const int PostFilterScanLimit = 5_000;
    // Bounded parallelism for per-item attachment lookups (list_items item_has_attachments and
    // attachment_content_types): each lookup is a remote backend call, so an unbounded fan-out
    // over a 5,000-item scan window would throw 5,000 concurrent requests at the backend.
    private const int AttachmentLookupParallelism = 8;
    /// <summary>
    /// Replaces a missing logger with the null logger, so the log calls below never need a null
    /// check.
    /// </summary>
    private readonly ILogger<ReadService> logger = logger ?? NullLogger<ReadService>.Instance;
    /// <summary>
    /// Logged once at the end of each list run; Offset is the last backend offset requested, not a
    /// page count, e.g. three pages of 100 log pages_offset=200.
    /// </summary>
    private static readonly Action<ILogger, int, int, bool, Exception?> LogBackendPaging =
        LoggerMessage.Define<int, int, bool>(
            LogLevel.Information,
            new EventId(0),
            "list_items backend paging: pages_offset={Offset}, items={Count}, truncated={Truncated}"
        );

    /// <summary>
    /// Takes no message arguments; the exception passed in is attached to the log entry.
    /// </summary>
    private static readonly Action<ILogger, Exception> LogServerSettingsUnavailable = LoggerMessage.Define(
        LogLevel.Warning,
        new EventId(1),
        "Server settings unavailable; falling back to default paging limits."
    );

    /// <summary>
    /// Only ArgumentException, such as an unresolvable 'me' user, becomes an error payload here;
    /// backend and cancellation exceptions reach the caller unchanged.
    /// </summary>
    public async Task<object> ListItemsAsync(ItemFilter filter, CancellationToken cancellationToken = default)
    {
        try
        {
            return await ListPageAsync(filter, cancellationToken);
        }
        catch (ArgumentException ex)
        {
            return ErrorPayloads.General("list_items", ex.Message, "Correct the filter value and retry.");
        }
    }

    /// <summary>
    /// Collects one ItemPage over as many backend pages as needed, stopping when capacity is
    /// filled, when the backend reports no further page, or when a post-filter has scanned
    /// PostFilterScanLimit items. Server limits are read once per call and drive both the page step
    /// and the search-limit check.
    /// </summary>
    private async Task<ItemPage> ListPageAsync(ItemFilter filter, CancellationToken cancellationToken)
    {
        var limits = await GetServerLimitsAsync(cancellationToken);
        // 'me' in users and exclude_users stands for the logged-in user and becomes that user's id;
        // a user that can't be found is an error.
        if (new[] { filter.Users, filter.ExcludeUsers }.Any(users => users?.Contains("me", StringComparer.OrdinalIgnoreCase) == true))
        {
            // The user id must be a positive long; a missing user, a missing ID or an id of 0 all
            // throw, which ListItemsAsync and CountItemsAsync turn into an error payload.
            var me = (await client.User.GetUserInfoAsync(cancellationToken)).Value?.ID is long id and > 0
                ? id.ToString(CultureInfo.InvariantCulture)
                : throw new ArgumentException("'me' stands for the logged-in user, who could not be found.");
            // Replaces only case-insensitive 'me' entries and keeps every other value, so ['Me',
            // '42'] with id 7 becomes ['7', '42']; a null list stays null.
            IReadOnlyList<string>? Me(IReadOnlyList<string>? users) =>
                users?.Select(user => string.Equals(user, "me", StringComparison.OrdinalIgnoreCase) ? me : user).ToArray();
            filter = filter with { Users = Me(filter.Users), ExcludeUsers = Me(filter.ExcludeUsers) };
        }
        // Null when the filter asks for no client-side checks; a non-null post-filter switches on
        // the scan limit and the post-filter report below.
        var postFilter = ItemPostFilter.From(filter);
        // Attachment post-filtering also asks the backend for attachment-flagged items only,
        // so the client-side check runs over a smaller page.
        ItemFilter browse;
        // A filter that already requires 'attachment', in any letter case, is sent unchanged, so
        // the flag is never added twice.
        if (postFilter?.FiltersAttachments == true
            && !(filter.MustHaveFlags ?? []).Contains("attachment", StringComparer.OrdinalIgnoreCase)
        )
        {
            // browse only goes to the backend; value masks, ordering, summaries, capacity and the
            // subgroup hint still use the original filter, so the added flag never appears in what
            // the caller sees.
            browse = filter with
            {
                MustHaveFlags = [.. filter.MustHaveFlags ?? [], "attachment"],
            };
        }
        else
        {
            browse = filter;
        }
        // A Limit of null, 0 or a negative number falls back to MaxPaginatedItems; Limit 25 stops
        // collecting at 25 matches.
        var pageCapacity = filter.Limit is > 0 ? filter.Limit.Value : MaxPaginatedItems;
        // Ids taken from earlier pages; an item that reappears on a later page, or several items
        // whose missing id was mapped to 0, are counted and matched only once.
        var seen = new HashSet<long>();
        var matched = new List<ItemSummary>();
        var offset = 0;
        var backendTruncated = false;
        var capacityReached = false;
        var scanLimitReached = false;
        // scannedItems counts distinct items received, postScannedItems only those walked by the
        // match loop; the first feeds the server search-limit check, the second the post-filter
        // scan limit.
        var scannedItems = 0;
        var postScannedItems = 0;
        while (true)
        {
            // Every request carries the same mapped filter, masks and ordering and differs only in
            // offset; the remarks mask is sent only when remarks were requested.
            var raw = await BackendResponse.RawAsync(client.Item.GetListAsync(
                BackendResponse.AsApiPayload(ItemFilterMapper.ToBackendFilter(browse, catalog)),
                ListValueMask.Compute(filter),
                filter.IncludeRemarks ? ListValueMask.Remarks : 0,
                offset,
                (int)filter.Order,
                (int)(filter.OrderDescending ? RpcItemOrderDirection.Descending : RpcItemOrderDirection.Ascending),
                null,
                cancellationToken
            ));
            var batch = ArrayElements(raw);
            // A batch means more is available only when it holds more items than the server page
            // size, e.g. 101 items with ElementsPerPage 100; a batch of exactly 100 ends the
            // paging.
            backendTruncated = batch.Length > limits.ElementsPerPage;
            var discovered = new List<ItemSummary>();
            foreach (var item in batch)
            {
                // Each element is mapped with the caller's detail options before de-duplication,
                // so a repeated item is mapped again before being dropped.
                var summary = ToItemSummary(item, filter);
                if (seen.Add(summary.Id))
                {
                    discovered.Add(summary);
                }
            }
            scannedItems += discovered.Count;

            bool[] matchFlags;
            if (postFilter is null)
            {
                // Without a post-filter every new item matches.
                matchFlags = [.. discovered.Select(_ => true)];
            }
            else
            {
                // Flags are computed for the whole batch even when only part of it fits into the
                // remaining capacity.
                matchFlags = await EvaluatePostFilterAsync(postFilter, discovered, cancellationToken);
            }
            int scannedThisBatch = 0;
            // Stops at capacity mid-batch, and scannedThisBatch records how many items were looked
            // at, e.g. capacity 10 reached at index 9 of a 50-item batch gives 10.
            for (var index = 0; index < discovered.Count && matched.Count < pageCapacity; index++)
            {
                scannedThisBatch++;
                if (matchFlags[index])
                {
                    matched.Add(discovered[index]);
                }
            }
            postScannedItems += scannedThisBatch;

            if (matched.Count >= pageCapacity)
            {
                capacityReached = true;
                // Unexamined items left in the batch mean more matches may exist, so the page
                // counts as truncated even when the backend had no further page; if capacity is
                // hit on the last item, only the backend flag decides.
                backendTruncated |= scannedThisBatch < discovered.Count;
            }
            else if (backendTruncated)
            {
                // The scan limit applies only when a post-filter runs and is checked only between
                // pages, so the scanned count can pass 5,000 by part of one batch, e.g. 4,999 plus
                // 101 gives 5,100.
                if (postFilter is not null && postScannedItems >= PostFilterScanLimit)
                {
                    scanLimitReached = true;
                    break;
                }
                // The next request starts one page size further on; the seen set drops any item
                // the previous oversized batch already delivered.
                offset += limits.ElementsPerPage;
                continue;
            }

            // Reached when capacity is not filled and the backend has no further page, so every
            // matching item has been collected.
            break;
        }

        // With a search term, reaching MaxSearchResults distinct items means the server may have
        // cut the result set, e.g. 1,024 scanned items against the default limit of 1,024.
        var serverSearchLimitReached = !string.IsNullOrWhiteSpace(filter.Search)
            && scannedItems >= limits.MaxSearchResults;
        // && binds tighter than ||: filling capacity alone is not truncation, it must coincide
        // with more items being available, while the scan limit or the server search limit each
        // truncate on their own.
        var effectiveTruncated = capacityReached && backendTruncated
            || scanLimitReached
            || serverSearchLimitReached;
        LogBackendPaging(logger, offset, matched.Count, effectiveTruncated, null);
        // Post-filter info is returned only when client-side filtering ran; its message depends on
        // whether the scan limit stopped the run.
        var postFilterInfo = postFilter is null
            ? null
            : new PostFilterInfo(
                postFilter.Applied,
                postScannedItems,
                scanLimitReached,
                scanLimitReached
                    ? $"Diese Filter wertet der MCP selbst aus (GREYHOUND kann das nicht). Nach {postScannedItems} "
                        + "geprüften Items wurde abgebrochen; es kann weitere Treffer geben. Mit engeren "
                        + "Server-Filtern (kinds, groups, date_range …) eingrenzen."
                    : "Diese Filter wertet der MCP selbst aus (GREYHOUND kann das nicht); alle passenden "
                        + "Items wurden geprüft."
            );
        // A deep link is offered only for a non-blank search term.
        var deepLink = string.IsNullOrWhiteSpace(filter.Search)
            ? null
            : new DeepLinkBuilder(options.PublicUrl).Search(filter.Search);
        // A truncated page reports Total as null with count semantics 'lower_bound'; an exact page
        // repeats the match count as Total.
        return new ItemPage(
            matched,
            effectiveTruncated ? null : matched.Count,
            effectiveTruncated,
            effectiveTruncated ? "lower_bound" : "exact",
            matched.Count,
            deepLink,
            SubgroupsHint(filter),
            serverSearchLimitReached,
            postFilterInfo
        );
    }

    // Evaluates the client-side filters over an already-discovered page. Recipient filtering is
    // pure; attachment checks run only for otherwise-matching items, with bounded parallelism
    // so a 5,000-item scan window stays at a fixed number of concurrent backend calls.
    private async Task<bool[]> EvaluatePostFilterAsync(
        ItemPostFilter postFilter,
        List<ItemSummary> candidates,
        CancellationToken cancellationToken
    )
    {
        // Recipient matching runs synchronously over all candidates, and its result decides which
        // items need an attachment lookup at all.
        var results = candidates.Select(postFilter.MatchesRecipients).ToArray();
        if (!postFilter.FiltersAttachments)
        {
            return results;
        }

        // Disposed only after Task.WhenAll has finished, so no task waits on or releases a
        // disposed semaphore.
        using var gate = new SemaphoreSlim(AttachmentLookupParallelism);
        await Task.WhenAll(
            Enumerable
                .Range(0, candidates.Count)
                .Where(index => results[index])
                .Select(async (index) =>
                {
                    // The wait happens before the try block, so a cancelled wait throws without
                    // releasing a slot it never took.
                    await gate.WaitAsync(cancellationToken);
                    try
                    {
                        var attachments = await AttachmentsOfAsync(candidates[index], cancellationToken);
                        // Each task writes only its own index, so results needs no locking; a
                        // failing lookup faults Task.WhenAll and the exception leaves this method.
                        results[index] = postFilter.MatchesAttachments(attachments);
                    }
                    finally
                    {
                        gate.Release();
                    }
                })
        );
        return results;
    }

    // Attachment metadata of one item summary: taken from the mapped item, otherwise fetched
    // through the attachment client when one is available.
    private async Task<IReadOnlyList<(string?, string?)>> AttachmentsOfAsync(
        ItemSummary item,
        CancellationToken cancellationToken
    )
    {
        // Only attachment entries that are string-keyed dictionaries count; each becomes a (name,
        // content type) pair, with a missing key giving null.
        var fromProjection = (item.Attachments ?? [])
            .OfType<IReadOnlyDictionary<string, object?>>()
            .Select(attachment => (
                attachment.GetValueOrDefault("name")?.ToString(),
                attachment.GetValueOrDefault("content_type")?.ToString()
            ))
            .ToArray();
        // An item whose mapped attachment list is empty or absent costs one backend call per check
        // when an attachment client exists; otherwise the empty projection is the answer.
        if (fromProjection.Length != 0 || attachmentClient is null)
        {
            return fromProjection;
        }

        var list = await BackendResponse.AsAttachmentsAsync(
            attachmentClient.Item.GetAttachmentListAsync(item.Id, cancellationToken)
        );
        return list.Select(attachment => (attachment.Name, attachment.ContentType)).ToArray();
    }

    /// <summary>
    /// Both limits fall back independently: settings with ElementsPerPage 50 but no
    /// MaxSearchResults give (50, 1024). Missing, fractional or out-of-int-range values take the
    /// default.
    /// </summary>
    private async Task<ServerLimits> GetServerLimitsAsync(CancellationToken cancellationToken)
    {
        // Only HTTP, invalid-operation and JSON errors are absorbed below; cancellation and any
        // other exception still reach the caller.
        try
        {
            var settings = await BackendResponse.RawAsync(
                client.Info.GetServerSettingsAsync(cancellationToken)
            );
            return new ServerLimits(
                IntProperty(settings, "ElementsPerPage") ?? ServerLimits.Default.ElementsPerPage,
                IntProperty(settings, "MaxSearchResults") ?? ServerLimits.Default.MaxSearchResults
            );
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException or JsonException)
        {
            // Settings are advisory for paging; keep defaults instead of failing the read.
            LogServerSettingsUnavailable(logger, ex);
            return ServerLimits.Default;
        }
    }

    /// <summary>
    /// Unlike the list and count methods, any exception here, cancellation included, is turned into
    /// an error payload.
    /// </summary>
    public async Task<object> GetItemAsync(
        long itemId,
        ReadDetailOptions details,
        CancellationToken cancellationToken = default
    )
    {
        try
        {
            return await EnrichItemAsync(itemId, details, cancellationToken);
        }
        catch (Exception ex)
        {
            return ErrorPayloads.General("get_item", ex.Message, "Review the requested item_id and retry.");
        }
    }

    /// <summary>
    /// An explicit itemId wins over threadNumber; the number is resolved only when no id is given
    /// and the number is not blank.
    /// </summary>
    public async Task<object> GetThreadAsync(
        string? threadNumber,
        long? itemId,
        ReadDetailOptions details,
        CancellationToken cancellationToken = default
    )
    {
        var resolvedItemId = itemId;
        if (resolvedItemId is null && !string.IsNullOrWhiteSpace(threadNumber))
        {
            // Searches the number field, newest start date first, and keeps a single hit; its id
            // then stands for the whole thread.
            var page = await ListPageAsync(
                new ItemFilter(
                    SearchIn: ["number"],
                    Search: threadNumber,
                    Limit: 1,
                    IncludeBodySnippet: true,
                    IncludeRemarks: true,
                    Order: ItemOrderField.StartDate,
                    OrderDescending: true
                ),
                cancellationToken
            );
            resolvedItemId = page.Items.Count > 0 ? page.Items[0].Id : null;
        }

        if (resolvedItemId is null)
        {
            // An unresolvable thread gives an empty result rather than an error.
            return new Dictionary<string, object?>
            {
                ["count"] = 0,
                ["items"] = Array.Empty<object>(),
            };
        }

        // Backend errors from here on are not caught and reach the caller.
        var raw = await BackendResponse.RawAsync(client.Item.GetThreadListAsync(
            resolvedItemId.Value,
            0,
            null,
            true,
            null,
            cancellationToken
        ));
        // Keep the envelope's top-level members; its item array and total are replaced below.
        var result = raw.ValueKind == JsonValueKind.Object ? ToDictionary(raw) : [];
        var elements = ArrayElements(raw);
        // Between 1 and 200 members are enriched, e.g. Limit 0 gives 1 and Limit 500 gives 200;
        // enrichment runs concurrently, and each bare-id element costs an extra item fetch.
        var items = await Task.WhenAll(elements
            .Take(Math.Clamp(details.Limit, 1, 200))
            .Select(item => EnrichThreadItemAsync(item, details, cancellationToken)));
        // Sorts by start_date, falling back to created, with the default comparer on the enriched
        // values; members with neither key sort first.
        var ordered = items
            .OrderBy(item => item.GetValueOrDefault("start_date") ?? item.GetValueOrDefault("created"))
            .ToArray();
        result["items"] = ordered;
        // The envelope's own Items and Total would otherwise sit beside the new items and count
        // keys.
        result.Remove("Items");
        result.Remove("Total");
        // When only itemId was given, the first sorted member's thread_number is used; it stays
        // null for an empty thread or a member without one.
        result["thread_number"] = threadNumber
            ?? ordered.FirstOrDefault()?.GetValueOrDefault("thread_number")?.ToString();
        result["count"] = ordered.Length;
        // True only when the 200-member clamp or details.Limit dropped members from the backend
        // list.
        result["truncated"] = elements.Length > ordered.Length;
        var threadNumberValue = result["thread_number"]?.ToString();
        result["thread_deeplink"] = threadNumberValue is null
            ? null
            : new DeepLinkBuilder(options.PublicUrl).Thread(threadNumberValue);
        // Last activity needs a thread number, so it is fetched only when one was given or found.
        if (!string.IsNullOrWhiteSpace(threadNumberValue))
        {
            var lastModified = await BackendResponse.RawAsync(client.Item.GetLastModifiedForTaskNumberAsync(
                threadNumberValue,
                cancellationToken
            ));
            result["last_activity"] = ReadResponseMapper.ToLocalIso(Timestamp(lastModified));
        }

        return result;
    }

    public async Task<object> GetThreadLastModifiedAsync(
        string threadNumber,
        CancellationToken cancellationToken = default
    )
    {
        // Timestamp accepts a bare integer or an object with value or Value; any other shape
        // yields a null unix_timestamp.
        var raw = Timestamp(await BackendResponse.RawAsync(client.Item.GetLastModifiedForTaskNumberAsync(
            threadNumber,
            cancellationToken
        )));
        return new Dictionary<string, object?>
        {
            ["thread_number"] = threadNumber,
            ["last_modified"] = ReadResponseMapper.ToLocalIso(raw),
            ["unix_timestamp"] = raw,
        };
    }

    /// <summary>
    /// Counts by listing: runs ListPageAsync with bodies, remarks and ordering switched off and
    /// derives item count, distinct thread numbers and ids from the page. Only ArgumentException is
    /// turned into an error payload.
    /// </summary>
    public async Task<object> CountItemsAsync(
        ItemFilter filter,
        int? maxCount,
        bool unbounded,
        bool exact,
        CancellationToken cancellationToken = default
    )
    {
        try
        {
            // maxCount 0 or below becomes 1 and a missing maxCount defaults to
            // PostFilterScanLimit; cap is used only when maxCount was given.
            var cap = Math.Max(1, maxCount ?? PostFilterScanLimit);
            // exact or unbounded drop the Limit, so ListPageAsync collects up to
            // MaxPaginatedItems; otherwise maxCount wins over filter.Limit, e.g. maxCount 50 caps
            // at 50. The full field set is requested only when a post-filter will run.
            var page = await ListPageAsync(
                filter with
                {
                    Limit = exact || unbounded ? null : maxCount.HasValue ? cap : filter.Limit,
                    Fields = ItemPostFilter.From(filter) is null ? ItemFieldSet.Summary : ItemFieldSet.Full,
                    IncludeBodySnippet = false,
                    IncludeFullBody = false,
                    IncludeRemarks = false,
                    Order = ItemOrderField.None,
                    OrderDescending = false,
                },
                cancellationToken
            );
            // Blank numbers are skipped and the rest de-duplicated and sorted ordinally, so
            // thread_count counts distinct numbers, not items.
            var threads = page.Items
                .Select((item) => item.Number)
                .Where((number) => !string.IsNullOrWhiteSpace(number))
                .Distinct(StringComparer.Ordinal)
                .OrderBy((number) => number, StringComparer.Ordinal)
                .ToArray();
            // Either Truncated or a 'lower_bound' count semantics makes the count a lower bound.
            var lowerBound = page.Truncated || string.Equals(
                page.CountSemantics,
                "lower_bound",
                StringComparison.Ordinal
            );
            // A lower bound shows the items actually collected; an exact page shows Total, which
            // ListPageAsync sets equal to the item count.
            var displayCount = lowerBound ? page.Items.Count : page.Total ?? page.Items.Count;
            // The note gives the first reason that applies, in order: the post-filter scan limit,
            // then the server search limit, then a plain cap; an exact count carries no note.
            return new CountResult(
                displayCount,
                threads.Length,
                threads,
                lowerBound,
                lowerBound ? "lower_bound" : "exact",
                !lowerBound,
                page.Items.Select((item) => item.Id).ToArray(),
                page.PostFilter?.ScanLimitReached == true
                    ? $"Mindestens {displayCount} Items: recipients_count bzw. attachment_content_types "
                        + $"wertet der MCP selbst aus; nach {page.PostFilter.ScannedItems} geprüften Items "
                        + "wurde abgebrochen. count und thread_count sind nur Untergrenzen — mit Server-Filtern "
                        + "(kinds, groups, date_range …) eingrenzen."
                    : page.ServerSearchLimitReached
                        ? $"Mindestens {displayCount} Items: Die Volltextsuche hat das serverseitige "
                            + "MaxSearchResults-Limit erreicht; count und thread_count sind nur Untergrenzen. "
                            + "unbounded=true kann dieses Serverlimit nicht aufheben."
                        : lowerBound
                            ? $"Mehr als {displayCount} Items: Beim Cap abgeschnitten; count und thread_count sind nur "
                                + "Untergrenzen. Mit unbounded=true vollständig zählen."
                            : null,
                page.SubgroupsHint
            );
        }
        catch (ArgumentException ex)
        {
            return ErrorPayloads.General("count_items", ex.Message, "Correct the filter value and retry.");
        }
    }

    public async Task<object> SearchContactsAsync(
        string query,
        int limit,
        IReadOnlyList<string> kinds,
        IReadOnlyList<string> searchIn,
        CancellationToken cancellationToken = default
    )
    {
        // Only null, empty or whitespace queries are rejected.
        if (string.IsNullOrWhiteSpace(query))
        {
            return ErrorPayloads.General(
                "search_contacts",
                "query is required and must not be empty.",
                "Provide at least three characters and retry."
            );
        }

        var value = await ContactListAsync(query, limit, searchIn, cancellationToken);
        List<object?> contacts = [];
        // Results are cut again to at least one, and each kept contact costs one more sequential
        // GetAsync for its full record.
        foreach (var item in ArrayElements(value).Take(Math.Max(1, limit)))
        {
            // Entries without a positive ID are skipped without replacement, so fewer than limit
            // contacts can come back.
            var id = IntegerProperty(item, "ID") ?? 0;
            if (id <= 0)
            {
                continue;
            }

            var summary = ToDictionary(item);
            var full = ToDictionary(await BackendResponse.RawAsync(client.Item.GetAsync(
                id,
                markAsReading: false,
                cancellationToken: cancellationToken
            )));
            contacts.Add(ContactResult(id, summary, full, kinds));
        }

        return new Dictionary<string, object?>
        {
            ["query"] = query,
            ["count"] = contacts.Count,
            ["truncated"] = (IntegerProperty(value, "Total") ?? contacts.Count) > contacts.Count,
            ["contacts"] = contacts,
        };
    }

    public async Task<object> ListCorrespondenceAsync(
        string nameOrEmail,
        string mode,
        int limit,
        ReadDetailOptions details,
        CancellationToken cancellationToken = default
    )
    {
        if (string.IsNullOrWhiteSpace(nameOrEmail))
        {
            return ErrorPayloads.General(
                "list_correspondence_with_contact",
                "name_or_email is required and must not be empty.",
                "Provide a contact name or complete email address and retry."
            );
        }

        // Mode matching ignores case, so 'Search' and 'HISTORY' are accepted.
        var searchMode = string.Equals(mode, "search", StringComparison.OrdinalIgnoreCase);
        var historyMode = string.Equals(mode, "history", StringComparison.OrdinalIgnoreCase);
        if (!searchMode && !historyMode)
        {
            return ErrorPayloads.General(
                "list_correspondence_with_contact",
                $"Unsupported mode '{mode}'.",
                "Use mode='search' or mode='history' and retry."
            );
        }

        if (searchMode)
        {
            // Search mode lists items by full-text search in the address field and looks up a
            // maintained contact only to report it; the contact does not narrow the items.
            var page = await ListPageAsync(
                FilterForCorrespondence(nameOrEmail, limit, details),
                cancellationToken
            );
            var contact = await FindContactAsync(nameOrEmail, limit, cancellationToken);
            return SearchCorrespondenceResult(nameOrEmail, page, contact);
        }

        // History needs a contact with at least one link; without one the reply points to search
        // mode instead of failing.
        var found = await FindContactAsync(nameOrEmail, limit, cancellationToken);
        if (found is null)
        {
            return new Dictionary<string, object?>
            {
                ["mode"] = "history",
                ["contact"] = null,
                ["count"] = 0,
                ["truncated"] = false,
                ["items"] = Array.Empty<object>(),
                ["note"] = "No contact found; use mode='search' for index-based correspondence.",
            };
        }

        // found["id"] is the long that ContactResult stored, so this conversion cannot lose
        // digits.
        var contactId = Convert.ToInt64(found["id"], CultureInfo.InvariantCulture);
        var relatedJson = new Dictionary<string, object?> { ["ContactRef"] = contactId };
        // Lists items referencing the contact, newest created first from offset 0; only the first
        // limit elements of the reply are kept.
        var items = await BackendResponse.RawAsync(client.Item.GetListAsync(
            BackendResponse.AsApiPayload(relatedJson),
            0,
            0,
            0,
            (int)RpcItemOrderBy.Created,
            (int)RpcItemOrderDirection.Descending,
            null,
            cancellationToken
        ));
        // Enrichment runs concurrently; Task.WhenAll keeps input order, which
        // HistoryCorrespondenceResult then re-sorts by date.
        var related = await Task.WhenAll(ArrayElements(items)
            .Take(Math.Max(1, limit))
            .Select(item => EnrichThreadItemAsync(item, details, cancellationToken)));
        return HistoryCorrespondenceResult(contactId, found, related);
    }

    /// <summary>
    /// Reminders use a fixed detail set: body snippet and remarks on, everything else off.
    /// </summary>
    public async Task<object> ListRemindersAsync(CancellationToken cancellationToken = default)
    {
        var raw = await BackendResponse.RawAsync(client.Item.GetReminderListAsync(cancellationToken));
        var reminders = ArrayElements(raw)
            .Select(item => ReadResponseMapper.EnrichItem(
                ToDictionary(item),
                options.PublicUrl,
                includeBodySnippet: true,
                includeFullBody: false,
                includeRemarks: true,
                catalog: catalog,
                includeAllRecipients: false,
                includeUserFields: false,
                includeKindSpecific: false,
                includeRawHeader: false,
                includeHtml: false,
                includeSource: false
            ))
            .ToArray();
        return new Dictionary<string, object?> { ["count"] = reminders.Length, ["reminders"] = reminders };
    }

    /// <summary>
    /// count and truncated come straight from the page; the contact, if any, is only echoed back.
    /// </summary>
    private static Dictionary<string, object?> SearchCorrespondenceResult(
        string query,
        ItemPage page,
        IReadOnlyDictionary<string, object?>? contact
    )
    {
        var historyOffer = contact is null
            ? "A complete ContactRef history is available with mode='history' when a maintained contact is found."
            : "A complete ContactRef history is available with mode='history' for this maintained contact.";
        // Items are ordered by start, created or modified date compared as ordinal strings, so an
        // item without any date (empty key) comes first; each is tagged as found via address
        // search.
        var items = page.Items.OrderBy(ChronologicalKey, StringComparer.Ordinal).Select(WithAddressSearch).ToArray();
        return new Dictionary<string, object?>
        {
            ["mode"] = "search",
            ["query"] = query,
            ["searched"] = "address_field_fulltext",
            ["contact_found"] = contact,
            ["history_offer"] = historyOffer,
            ["count"] = page.Items.Count,
            ["truncated"] = page.Truncated,
            ["items"] = items,
        };
    }

    /// <summary>
    /// count is the number of enriched items, and truncated is fixed to false here.
    /// </summary>
    private static Dictionary<string, object?> HistoryCorrespondenceResult(
        long contactId,
        IReadOnlyDictionary<string, object?> contact,
        IReadOnlyDictionary<string, object?>[] items
    )
    {
        var ordered = items.OrderBy(ChronologicalKey, StringComparer.Ordinal).Select(WithContactReference).ToArray();
        return new Dictionary<string, object?>
        {
            ["mode"] = "history",
            ["contact"] = new Dictionary<string, object?> { ["id"] = contactId, ["name"] = contact["name"] },
            ["count"] = items.Length,
            ["truncated"] = false,
            ["items"] = ordered,
        };
    }

    /// <summary>
    /// Lists contact items only, ordered by subject ascending, asking for at most max(1, limit)
    /// entries.
    /// </summary>
    private async Task<JsonElement> ContactListAsync(
        string query,
        int limit,
        IReadOnlyList<string> searchIn,
        CancellationToken cancellationToken
    )
    {
        // The default field mask is built per query and handed to SearchFieldMask.Compute together
        // with searchIn; the Kinds value is sent unchanged on every call.
        var json = new Dictionary<string, object?>
        {
            ["SearchFor"] = query,
            // Without search_in: address and remarks, and the user fields too for a purely numeric query.
            ["SearchFields"] = SearchFieldMask.Compute(searchIn, 1 | 32 | (query.Trim().All(char.IsAsciiDigit) ? 16 : 0)),
            ["Kinds"] = 0x00000100,
        };
        return await BackendResponse.RawAsync(client.Item.GetListAsync(
            BackendResponse.AsApiPayload(json),
            0,
            0,
            0,
            (int)RpcItemOrderBy.Subject,
            (int)RpcItemOrderDirection.Ascending,
            Math.Max(1, limit),
            cancellationToken
        ));
    }

    /// <summary>
    /// Searches by address only and takes the first entry whose LinkCount is a positive int;
    /// matching contacts without links are ignored.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, object?>?> FindContactAsync(
        string query,
        int limit,
        CancellationToken cancellationToken
    )
    {
        var value = await ContactListAsync(query, limit, AddressSearchFields, cancellationToken);
        var matches = ArrayElements(value);
        var match = matches.FirstOrDefault(item => item.TryGetProperty("LinkCount", out var links)
            && links.TryGetInt32(out var count)
            && count > 0);
        // With no match, match is the default JsonElement, whose Undefined kind makes
        // IntegerProperty return null.
        var id = IntegerProperty(match, "ID");
        if (id is null)
        {
            return null;
        }

        var summary = ToDictionary(match);
        // The full record supplies the contact properties ContactResult reads; no kinds are
        // passed, so every com link except kind 5 is kept.
        var full = ToDictionary(await BackendResponse.RawAsync(client.Item.GetAsync(
            id.Value,
            markAsReading: false,
            cancellationToken: cancellationToken
        )));
        return ContactResult(id.Value, summary, full);
    }

    /// <summary>
    /// Loads one item without marking it as being read and maps it with the caller's detail
    /// options.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, object?>> EnrichItemAsync(
        long id,
        ReadDetailOptions details,
        CancellationToken cancellationToken
    )
    {
        var raw = ToDictionary(await BackendResponse.RawAsync(client.Item.GetAsync(
            id,
            markAsReading: false,
            cancellationToken: cancellationToken
        )));
        return EnrichItem(raw, details);
    }

    private async Task<IReadOnlyDictionary<string, object?>> EnrichThreadItemAsync(
        JsonElement item,
        ReadDetailOptions details,
        CancellationToken cancellationToken
    )
    {
        var raw = ToDictionary(item);
        // An element holding only an ID is treated as a bare reference and loaded in full; an
        // element with more keys is enriched as delivered.
        if (raw.Count == 1 && long.TryParse(raw.GetValueOrDefault("ID")?.ToString(), out var itemId))
        {
            return await EnrichItemAsync(itemId, details, cancellationToken);
        }

        return EnrichItem(raw, details);
    }

    /// <summary>
    /// All detail flags pass straight through, including source, which list summaries always switch
    /// off.
    /// </summary>
    private IReadOnlyDictionary<string, object?> EnrichItem(
        IReadOnlyDictionary<string, object?> item,
        ReadDetailOptions details
    ) => ReadResponseMapper.EnrichItem(
        item,
        options.PublicUrl,
        includeBodySnippet: details.IncludeBodySnippet,
        includeFullBody: details.IncludeFullBody,
        includeRemarks: details.IncludeRemarks,
        catalog: catalog,
        includeAllRecipients: details.IncludeAllRecipients,
        includeUserFields: details.IncludeUserFields,
        includeKindSpecific: details.IncludeKindSpecific,
        includeRawHeader: details.IncludeRawHeader,
        includeHtml: details.IncludeHtml,
        includeSource: details.IncludeSource
    );

    /// <summary>
    /// Shared search_in value for address-only contact and correspondence searches.
    /// </summary>
    private static readonly string[] AddressSearchFields = ["address"];

    /// <summary>
    /// Copies every detail flag into an address full-text filter; Limit is at least 1, so
    /// ListPageAsync never falls back to MaxPaginatedItems here.
    /// </summary>
    private static ItemFilter FilterForCorrespondence(string query, int limit, ReadDetailOptions details) => new(
        Search: query,
        SearchIn: [.. AddressSearchFields],
        Limit: Math.Max(1, limit),
        IncludeBodySnippet: details.IncludeBodySnippet,
        IncludeFullBody: details.IncludeFullBody,
        IncludeHtml: details.IncludeHtml,
        IncludeRemarks: details.IncludeRemarks,
        IncludeUserFields: details.IncludeUserFields,
        IncludeKindSpecific: details.IncludeKindSpecific,
        IncludeRawHeader: details.IncludeRawHeader,
        IncludeAllRecipients: details.IncludeAllRecipients
    );

    /// <summary>
    /// found_via tags attached to correspondence items, one per mode.
    /// </summary>
    private static readonly string[] AddressSearchFoundVia = ["address_search"];
    private static readonly string[] ContactReferenceFoundVia = ["contact_ref"];

    /// <summary>
    /// Turns an ItemSummary into a dictionary by a JSON round trip, so non-null values come back as
    /// JsonElement and keys follow the serializer's naming of ItemSummary; Add throws if a key
    /// named found_via already exists.
    /// </summary>
    private static Dictionary<string, object?> WithAddressSearch(ItemSummary item)
    {
        var json = JsonSerializer.Serialize(item);
        var map = JsonSerializer.Deserialize<Dictionary<string, object?>>(json)!;
        map.Add("found_via", AddressSearchFoundVia);
        return map;
    }

    /// <summary>
    /// Copies the item into a new ordinal-keyed dictionary before tagging, leaving the caller's
    /// dictionary unchanged; an existing found_via key makes Add throw.
    /// </summary>
    private static Dictionary<string, object?> WithContactReference(IReadOnlyDictionary<string, object?> item)
    {
        var map = new Dictionary<string, object?>(item, StringComparer.Ordinal);
        map.Add("found_via", ContactReferenceFoundVia);
        return map;
    }

    /// <summary>
    /// Falls back from start date to created to modified; an item with none gets an empty key and
    /// sorts first.
    /// </summary>
    private static string ChronologicalKey(ItemSummary item) =>
        item.StartDate ?? item.Created ?? item.Modified ?? string.Empty;

    /// <summary>
    /// Same fallback order for enriched dictionaries, read through ToString.
    /// </summary>
    private static string ChronologicalKey(IReadOnlyDictionary<string, object?> item) =>
        item.GetValueOrDefault("start_date")?.ToString()
        ?? item.GetValueOrDefault("created")?.ToString()
        ?? item.GetValueOrDefault("modified")?.ToString()
        ?? string.Empty;

    /// <summary>
    /// Builds the contact reply from the fully fetched item, using the list summary only for
    /// subject and group fallbacks; kinds narrows the returned com links.
    /// </summary>
    private Dictionary<string, object?> ContactResult(
        long id,
        IReadOnlyDictionary<string, object?> summary,
        IReadOnlyDictionary<string, object?> full,
        IReadOnlyList<string>? kinds = null
    )
    {
        var properties = full.GetValueOrDefault("Properties") as IReadOnlyDictionary<string, object?>;
        var contact = properties?.GetValueOrDefault("Contact") as IReadOnlyDictionary<string, object?>;
        var firstname = Text(contact, "Firstname");
        var lastname = Text(contact, "Lastname");
        var company = Text(contact, "Company");
        var subject = Text(full, "Subject") ?? Text(summary, "Subject") ?? string.Empty;
        var personName = string.Join(' ', new[] { firstname, lastname }
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Select(value => value!.Trim()));
        // First 'X', last 'Y', company 'Z' give 'X Y (Z)'; without a company 'X Y'; without a
        // person name the company, or the subject when company is null.
        var name = personName.Length > 0 && !string.IsNullOrWhiteSpace(company)
            ? $"{personName} ({company})"
            : personName.Length > 0 ? personName : company ?? subject;
        // Enrichment is used here only for its group name; the other enriched fields are not
        // returned.
        var enriched = ReadResponseMapper.EnrichItem(
            full,
            options.PublicUrl,
            includeBodySnippet: true,
            includeFullBody: false,
            includeUserFields: false,
            includeRemarks: true,
            catalog: catalog,
            includeAllRecipients: false,
            includeKindSpecific: false,
            includeRawHeader: false,
            includeHtml: false,
            includeSource: false
        );
        // The deep link combines the id, the fixed kind 'contact', the numeric State (0 when
        // absent) and the subject.
        return new Dictionary<string, object?>
        {
            ["id"] = id,
            ["name"] = name,
            ["firstname"] = firstname,
            ["lastname"] = lastname,
            ["company"] = company,
            ["com_links"] = ComLinks(contact is null ? null : contact.GetValueOrDefault("ComLinks"), kinds),
            ["group"] = enriched.GetValueOrDefault("group") ?? Text(summary, "GroupName"),
            ["deeplink"] = new DeepLinkBuilder(options.PublicUrl).Item(id, "contact", StateValue(full), subject),
        };
    }

    /// <summary>
    /// Maps one list element through ReadResponseMapper with the filter's detail flags, never
    /// including source. Missing values fall back to id 0, kind 'email', state 'open' and a thread
    /// number equal to the item number; unparsable size or recipients_count become null.
    /// </summary>
    private ItemSummary ToItemSummary(JsonElement item, ItemFilter filter)
    {
        var mapped = ReadResponseMapper.EnrichItem(
            ToDictionary(item),
            options.PublicUrl,
            includeBodySnippet: filter.IncludeBodySnippet,
            includeFullBody: filter.IncludeFullBody,
            includeRemarks: filter.IncludeRemarks,
            catalog: catalog,
            includeAllRecipients: filter.IncludeAllRecipients,
            includeUserFields: filter.IncludeUserFields,
            includeKindSpecific: filter.IncludeKindSpecific,
            includeRawHeader: filter.IncludeRawHeader,
            includeHtml: filter.IncludeHtml,
            includeSource: false
        );
        string? MappedString(string key) => mapped.GetValueOrDefault(key)?.ToString();

        var number = MappedString("number") ?? string.Empty;
        return new ItemSummary(
            Id: Convert.ToInt64(mapped.GetValueOrDefault("id") ?? 0, CultureInfo.InvariantCulture),
            Number: number,
            Kind: MappedString("kind") ?? "email",
            State: MappedString("state") ?? "open",
            Subject: MappedString("subject"),
            Modified: MappedString("modified"),
            Group: MappedString("group"),
            User: MappedString("user"),
            Topic: MappedString("topic"),
            Color: MappedString("color"),
            Deeplink: MappedString("deeplink"),
            Body: mapped.GetValueOrDefault("body") as IReadOnlyDictionary<string, object?>,
            UserDisplayName: MappedString("user_display_name"),
            From: MappedString("from"),
            Priority: MappedString("priority"),
            Flags: mapped.GetValueOrDefault("flags") as IReadOnlyList<string>,
            Created: MappedString("created"),
            StartDate: MappedString("start_date"),
            EndDate: MappedString("end_date"),
            Remind: MappedString("remind"),
            Size: long.TryParse(MappedString("size"), out var size) ? size : null,
            ThreadNumber: MappedString("thread_number") ?? number,
            Recipients: mapped.GetValueOrDefault("recipients") as IReadOnlyList<string>,
            RecipientsCount: int.TryParse(MappedString("recipients_count"), out var count) ? count : null,
            Remarks: mapped.GetValueOrDefault("remarks") as IReadOnlyList<object?>,
            UserFields: mapped.GetValueOrDefault("user_fields") as IReadOnlyList<object?>,
            Attachments: mapped.GetValueOrDefault("attachments") as IReadOnlyList<object?>
        );
    }

    // filter.Groups gilt nur für die genannte Gruppe. Der Hinweis nennt die NICHT gezählten
    // Untergruppen, damit die Agentin den Nutzer darauf hinweisen kann.
    private Dictionary<string, object?>? SubgroupsHint(ItemFilter filter)
    {
        // No hint without a groups filter or without any group paths in the catalog.
        if (filter.Groups is not { Count: > 0 } || catalog.GroupPaths.Count == 0)
        {
            return null;
        }

        // Groups that resolve to no id are dropped without notice.
        var ids = filter.Groups.Select(ResolveGroupId).Where(id => id is not null).Select(id => id!.Value).ToArray();
        // Descendants of all queried groups are merged and de-duplicated; the name is the last
        // path segment, e.g. path 'A > B > C' gives 'C'.
        var subgroups = ids
            .SelectMany(DescendantGroups)
            .Distinct()
            .Select(group => new Dictionary<string, object?>
            {
                ["id"] = group.Id,
                ["name"] = group.Path.Split(" > ").Last(),
                ["path"] = group.Path,
            })
            .ToArray();
        // Null when none of the queried groups has subgroups in the catalog.
        if (subgroups.Length == 0)
        {
            return null;
        }

        return new Dictionary<string, object?>
        {
            ["queried_groups_toplevel_only"] = true,
            ["subgroups_not_included"] = subgroups,
            ["note"] = $"Die Abfrage zahlt NUR die genannte(n) Gruppe(n), NICHT die {subgroups.Length} "
                + "Untergruppe(n). Den Nutzer darauf hinweisen, dass dort weitere Elemente liegen "
                + "konnen und anbieten, die Untergruppen einzuschließen.",
        };
    }

    /// <summary>
    /// Matches every catalog path that starts with the parent path plus ' &gt; ', ignoring case, so
    /// grandchildren count too: parent 'A' matches 'A &gt; B' and 'A &gt; B &gt; C' but not 'AB'.
    /// Entries with non-integer keys are skipped.
    /// </summary>
    private IEnumerable<(long Id, string Path)> DescendantGroups(long groupId)
    {
        if (!catalog.GroupPaths.TryGetValue(groupId.ToString(CultureInfo.InvariantCulture), out var parentPath))
        {
            return [];
        }

        var prefix = parentPath + " > ";
        return catalog.GroupPaths
            .Where(pair => pair.Value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                && long.TryParse(pair.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
            .Select(pair => (long.Parse(pair.Key, CultureInfo.InvariantCulture), pair.Value));
    }

    /// <summary>
    /// A numeric string is taken as the id without checking the catalog; otherwise the name is
    /// looked up case-insensitively in Groups first, then among full paths.
    /// </summary>
    private long? ResolveGroupId(string group)
    {
        if (long.TryParse(group, out var numeric))
        {
            return numeric;
        }

        // With no match, FirstOrDefault yields a pair with a null Key, which lets ?? move on to
        // the path lookup.
        var idKey = catalog.Groups
            .FirstOrDefault(pair => string.Equals(pair.Value, group, StringComparison.OrdinalIgnoreCase))
            .Key
            ?? catalog.GroupPaths.FirstOrDefault(pair =>
                string.Equals(pair.Value, group, StringComparison.OrdinalIgnoreCase))
                .Key;
        return long.TryParse(idKey, out var id) ? id : null;
    }

    /// <summary>
    /// Returns an empty array unless the value is an enumerable of objects; kind 5 links are always
    /// dropped, and a non-empty kinds list keeps only links whose kind name it holds, e.g.
    /// ['Phone'] keeps kind 3.
    /// </summary>
    private static object[] ComLinks(object? value, IReadOnlyList<string>? kinds)
    {
        if (value is not IEnumerable<object?> links)
        {
            return [];
        }

        return links
            .OfType<IReadOnlyDictionary<string, object?>>()
            .Where(link => LinkKind(link) != 5)
            .Where(link => kinds is not { Count: > 0 } || kinds.Contains(ContactLinkKind(LinkKind(link)), StringComparer.OrdinalIgnoreCase))
            .Select(link => (object)MapComLink(link))
            .ToArray();
    }

    private static Dictionary<string, object?> MapComLink(IReadOnlyDictionary<string, object?> link)
    {
        var kind = LinkKind(link);
        // Missing Kind, Category or Preferred default to 0, 0 and false; Convert throws on values
        // it cannot convert.
        var category = Convert.ToInt32(link.GetValueOrDefault("Category") ?? 0, CultureInfo.InvariantCulture);
        // Leading and trailing angle brackets are stripped from the value, so '<text>' becomes
        // 'text'.
        return new Dictionary<string, object?>
        {
            ["kind"] = ContactLinkKind(kind),
            ["category"] = ContactLinkCategory(category),
            ["value"] = (Text(link, "Text") ?? "").Trim('<', '>'),
            ["preferred"] = Convert.ToBoolean(link.GetValueOrDefault("Preferred") ?? false, CultureInfo.InvariantCulture),
        };
    }

    private static int LinkKind(IReadOnlyDictionary<string, object?> link) =>
        Convert.ToInt32(link.GetValueOrDefault("Kind") ?? 0, CultureInfo.InvariantCulture);

    /// <summary>
    /// Unmapped kinds keep their number, e.g. 7 gives 'unknown(7)'.
    /// </summary>
    private static string ContactLinkKind(int kind) => kind switch
    {
        0 => "email",
        1 => "fax",
        2 => "address",
        3 => "phone",
        4 => "mobile",
        _ => $"unknown({kind})",
    };

    /// <summary>
    /// Unmapped categories come back as their plain number.
    /// </summary>
    private static string ContactLinkCategory(int category) => category switch
    {
        0 => "none",
        1 => "business",
        2 => "private",
        3 => "invoice",
        4 => "supplier",
        _ => category.ToString(CultureInfo.InvariantCulture),
    };

    /// <summary>
    /// Null only when the dictionary is null or lacks the key; a present key, even with a null
    /// value, goes through EncodingRepair.Repair as a string.
    /// </summary>
    private static string? Text(IReadOnlyDictionary<string, object?>? values, string key) =>
        values is not null && values.TryGetValue(key, out var value) ? EncodingRepair.Repair(value?.ToString() ?? "") : null;

    /// <summary>
    /// Accepts a bare array or an object wrapping its array under one of the known names, tried in
    /// order; e.g. an object with an Items array and a Total gives the Items elements, and any
    /// other shape gives an empty array.
    /// </summary>
    private static JsonElement[] ArrayElements(JsonElement value)
    {
        if (value.ValueKind == JsonValueKind.Array)
        {
            return value.EnumerateArray().ToArray();
        }

        if (value.ValueKind != JsonValueKind.Object)
        {
            return [];
        }

        var key = ItemCollectionPropertyNames.FirstOrDefault(name => value.TryGetProperty(name, out var property) && property.ValueKind == JsonValueKind.Array);
        return key is not null ? value.GetProperty(key).EnumerateArray().ToArray() : [];
    }

    /// <summary>
    /// Wrapper names in lookup order; a property is taken only when it actually holds an array.
    /// </summary>
    private static readonly string[] ItemCollectionPropertyNames = ["Items", "items", "Values", "values", "Data", "data"];

    /// <summary>
    /// A fractional or out-of-range number falls through to the property lookup, which returns null
    /// because the value is not an object.
    /// </summary>
    private static long? Timestamp(JsonElement value)
    {
        if (value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out var number))
        {
            return number;
        }

        return IntegerProperty(value, "value") ?? IntegerProperty(value, "Value");
    }

    /// <summary>
    /// 0 when State is missing or not an invariant integer.
    /// </summary>
    private static int StateValue(IReadOnlyDictionary<string, object?> item) =>
        int.TryParse(item.GetValueOrDefault("State")?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
            ? value
            : 0;

    /// <summary>
    /// Int32 lookup used for server settings; a non-object value, a missing property, a fraction or
    /// a number outside int range give null.
    /// </summary>
    private static int? IntProperty(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object
        && value.TryGetProperty(name, out var property)
        && property.TryGetInt32(out var number)
            ? number
            : null;

    /// <summary>
    /// Int64 lookup for ids, totals and timestamps; non-object values, including the default
    /// JsonElement, give null.
    /// </summary>
    private static long? IntegerProperty(JsonElement value, string name) =>
        value.ValueKind == JsonValueKind.Object
        && value.TryGetProperty(name, out var property)
        && property.TryGetInt64(out var number)
            ? number
            : null;

    /// <summary>
    /// Every raw backend object is normalized by ReadResponseMapper before any key lookup in this
    /// class.
    /// </summary>
    private static Dictionary<string, object?> ToDictionary(JsonElement value) =>
        ReadResponseMapper.NormalizeBackendObject(value);

    /// <summary>
    /// Paging limits for one list run; Default holds 100 items per page and 1,024 search results.
    /// </summary>
    private sealed record ServerLimits(int ElementsPerPage, int MaxSearchResults)
    {
        public static ServerLimits Default { get; } = new(100, 1024);
    }
}
