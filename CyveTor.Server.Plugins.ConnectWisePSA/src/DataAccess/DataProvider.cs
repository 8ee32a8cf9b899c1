/*
 * Reads and writes ConnectWise Manage data through DataAccessApi. Each public method builds a new
 * client API object from the caller's Configuration. It then either makes one call or requests
 * numbered pages, starting at 1, until a page comes back shorter than the page size or a limit is
 * reached. The ticket and charge-code readers share the same limit logic, and the last-hour
 * variants filter by a time taken from the injected clock. Every time-entry read goes through
 * GetAllTimeEntriesAsync with a condition string, and no state is kept between calls.
 */
using Connectwise.Api;
using Connectwise.Client;
using Connectwise.Model;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.TimeProviders;

namespace CyveTor.Server.Plugins.ConnectWisePSA.DataAccess;

public class DataProvider : IDataProvider
{
  /// <summary>
  /// Page size for every paged read in this class; a page of exactly this size is taken to mean
  /// more pages may follow.
  /// </summary>
  private const int PageSize = 1000;
  /// <summary>
  /// Caps how many ids go into one "id in (...)" condition, so larger id sets are split across
  /// several queries.
  /// </summary>
  private const int TimeEntryIdsPerRequest = 100;
  /// <summary>
  /// Matches notes that end in "CyveTor]", the closing text of CyveTorMarker.Value, so only
  /// entries carrying that suffix are returned.
  /// </summary>
  private const string MarkedNotesCondition = "notes like \"%CyveTor]\"";

  private readonly DataAccessApi _dataAccessApi;
  /// <summary>
  /// Supplies the current UTC time for the closed-since and last-hour cut-offs.
  /// </summary>
  private readonly TimeProvider _timeProvider;

  public DataProvider(DataAccessApi dataAccessApi, TimeProvider timeProvider)
  {
    _dataAccessApi = dataAccessApi;
    _timeProvider = timeProvider;
  }

  /// <summary>
  /// Pages through all charge codes, where a limit of 0 or null means no limit. With a limit, the
  /// page size is the smaller of the limit and 1000, and reading stops once twice the limit has
  /// been collected. A limit of 250 requests pages of 250 and stops after the second page at 500
  /// codes, so the result can exceed the limit.
  /// </summary>
  public async Task<ChargeCode[]> GetChargeCodesAsync(
    Configuration configuration,
    int? ticketsLimit,
    CancellationToken cancellationToken
  )
  {
    var chargeCodeList = new List<ChargeCode>();
    ChargeCode[] result;
    var maxTicketLimit = ticketsLimit is 0 or null ? null : ticketsLimit;
    var limitPerPage = maxTicketLimit is null ? PageSize : Math.Min(maxTicketLimit.Value, PageSize);
    var page = 1;
    var chargeCodesApi = new ChargeCodesApi(configuration);
    do
    {
      result = await _dataAccessApi
        .DoGetChargeCodesAsync(
          chargeCodesApi,
          page: page,
          pageSize: limitPerPage,
          createdOnOrAfter: null,
          cancellationToken
        )
        .ConfigureAwait(false);
      chargeCodeList.AddRange(result);
      // The check runs after each page is added, so the last page is kept whole rather than
      // trimmed to the limit.
      if (maxTicketLimit is not null && chargeCodeList.Count >= (maxTicketLimit * 2))
      {
        break;
      }

      // A short page ends the loop, and a total that is an exact multiple of the page size costs
      // one extra request that returns an empty page.
      page++;
    } while (result.Length == limitPerPage);

    return chargeCodeList.ToArray();
  }

  /// <summary>
  /// Makes one unpaged call through MyMemberInfosApi and returns the result as DataAccessApi gives
  /// it.
  /// </summary>
  public async Task<MyMemberInfo> GetMyMemberInfo(Configuration configuration, CancellationToken cancellationToken)
  {
    var api = new MyMemberInfosApi(configuration);
    return await _dataAccessApi.GetMyMemberInfo(api, cancellationToken).ConfigureAwait(false);
  }

  /// <summary>
  /// Reads every member in pages of 1000 with no limit, then sorts by Identifier so the order does
  /// not depend on how the pages came back.
  /// </summary>
  public async Task<MemberInfo[]> GetMembers(Configuration configuration, CancellationToken cancellationToken)
  {
    const int limitPerPage = PageSize;
    var page = 1;
    var memberList = new List<MemberInfo>();
    var membersApi = new MemberInfosApi(configuration);
    MemberInfo[] result;
    do
    {
      result = await _dataAccessApi
        .GetMembers(membersApi, limitPerPage, page, cancellationToken)
        .ConfigureAwait(false);
      memberList.AddRange(result);
      page++;
    } while (result.Length == limitPerPage);

    return memberList
      .OrderBy(c => c.Identifier)
      .ToArray();
  }

  /// <summary>
  /// Pages through service tickets with the same limit rules as charge codes, except that reading
  /// stops once the limit itself is reached. The last page is kept whole, so a limit of 1500 with
  /// pages of 1000 returns up to 2000 tickets.
  /// </summary>
  public async Task<Ticket[]> GetServiceTickets(
    Configuration configuration,
    int? ticketsLimit,
    int? closedInLastDays,
    CancellationToken cancellationToken
  )
  {
    DateOnly? closedDate = null;
    // A closedInLastDays of 3 becomes the UTC date three days before now with the time of day
    // dropped; null passes a null closed date.
    if (closedInLastDays.HasValue)
    {
      closedDate = DateOnly.FromDateTime(_timeProvider.GetUtcDateTimeNow().AddDays(-closedInLastDays.Value));
    }

    var serviceTicketList = new List<Ticket>();
    Ticket[] result;
    var maxTicketLimit = ticketsLimit is 0 or null ? null : ticketsLimit;
    var limitPerPage = maxTicketLimit is null ? PageSize : Math.Min(maxTicketLimit.Value, PageSize);
    var page = 1;
    var ticketsApi = new TicketsApi(configuration);
    do
    {
      result = await _dataAccessApi
        .DoGetServiceTicketsAsync(
          ticketsApi,
          page: page,
          pageSize: limitPerPage,
          closedDate: closedDate,
          lastUpdatedOnOrAfter: null,
          cancellationToken
        )
        .ConfigureAwait(false);
      serviceTicketList.AddRange(result);
      if (maxTicketLimit is not null && serviceTicketList.Count >= maxTicketLimit)
      {
        break;
      }

      page++;
    } while (result.Length == limitPerPage);

    return serviceTicketList.ToArray();
  }

  /// <summary>
  /// Uses the same paging and limit rules as GetServiceTickets, applied to project tickets through
  /// ProjectTicketsApi.
  /// </summary>
  public async Task<ProjectTicket[]> GetProjectsTickets(
    Configuration configuration,
    int? ticketsLimit,
    int? closedInLastDays,
    CancellationToken cancellationToken
  )
  {
    DateOnly? closedDate = null;
    if (closedInLastDays.HasValue)
    {
      closedDate = DateOnly.FromDateTime(_timeProvider.GetUtcDateTimeNow().AddDays(-closedInLastDays.Value));
    }

    var projectTicketList = new List<ProjectTicket>();
    ProjectTicket[] result;
    var maxTicketLimit = ticketsLimit is 0 or null ? null : ticketsLimit;
    var limitPerPage = maxTicketLimit is null ? PageSize : Math.Min(maxTicketLimit.Value, PageSize);
    var page = 1;
    var projectTicketsApi = new ProjectTicketsApi(configuration);
    do
    {
      result = await _dataAccessApi
        .DoGetProjectTicketsAsync(
          projectTicketsApi,
          page: page,
          pageSize: limitPerPage,
          closedDate: closedDate,
          lastUpdatedOnOrAfter: null,
          cancellationToken
        )
        .ConfigureAwait(false);
      projectTicketList.AddRange(result);
      if (maxTicketLimit is not null && projectTicketList.Count >= maxTicketLimit)
      {
        break;
      }

      page++;
    } while (result.Length == limitPerPage);

    return projectTicketList.ToArray();
  }

  /// <summary>
  /// Reads charge codes created in the hour before now, in pages of 1000. A full page already
  /// reaches the count check of 1000, so this makes exactly one request and returns at most 1000
  /// codes.
  /// </summary>
  public async Task<ChargeCode[]> GetChargeCodesForLastHour(
    Configuration configuration,
    int? ticketsLimit,
    CancellationToken cancellationToken
  )
  {
    var createdDate = _timeProvider.GetUtcDateTimeNow().AddHours(-1);
    var limitPerPage = PageSize;
    var page = 1;
    var chargeCodeList = new List<ChargeCode>();
    var chargeCodesApi = new ChargeCodesApi(configuration);
    ChargeCode[] result;
    do
    {
      result = await _dataAccessApi
        .DoGetChargeCodesAsync(
          chargeCodesApi,
          page: page,
          pageSize: limitPerPage,
          createdOnOrAfter: createdDate,
          cancellationToken
        )
        .ConfigureAwait(false);
      chargeCodeList.AddRange(result);
      if (chargeCodeList.Count >= limitPerPage)
      {
        break;
      }

      page++;
    } while (result.Length == limitPerPage);

    return chargeCodeList.ToArray();
  }

  /// <summary>
  /// Follows the same one-request pattern for service tickets, filtering on last update within the
  /// past hour instead of creation, with no closed-date filter.
  /// </summary>
  public async Task<Ticket[]> GetServiceTicketsForLastHour(
    Configuration configuration,
    int? ticketsLimit,
    CancellationToken cancellationToken
  )
  {
    var lastUpdatedOnOrAfter = _timeProvider.GetUtcDateTimeNow().AddHours(-1);
    var limitPerPage = PageSize;
    var page = 1;
    var serviceTicketList = new List<Ticket>();
    var ticketsApi = new TicketsApi(configuration);
    Ticket[] result;
    do
    {
      result = await _dataAccessApi
        .DoGetServiceTicketsAsync(
          ticketsApi,
          page: page,
          pageSize: limitPerPage,
          closedDate: null,
          lastUpdatedOnOrAfter: lastUpdatedOnOrAfter,
          cancellationToken
        )
        .ConfigureAwait(false);
      serviceTicketList.AddRange(result);
      if (serviceTicketList.Count >= limitPerPage)
      {
        break;
      }

      page++;
    } while (result.Length == limitPerPage);

    return serviceTicketList.ToArray();
  }

  /// <summary>
  /// Project-ticket counterpart of GetServiceTicketsForLastHour, with the same one-hour
  /// last-updated filter and one-page result.
  /// </summary>
  public async Task<ProjectTicket[]> GetProjectsTicketsForLastHour(
    Configuration configuration,
    int? ticketsLimit,
    CancellationToken cancellationToken
  )
  {
    var lastUpdatedOnOrAfter = _timeProvider.GetUtcDateTimeNow().AddHours(-1);
    var projectTicketList = new List<ProjectTicket>();
    var limitPerPage = PageSize;
    var page = 1;
    var projectTicketsApi = new ProjectTicketsApi(configuration);
    ProjectTicket[] result;
    do
    {
      result = await _dataAccessApi
        .DoGetProjectTicketsAsync(
          projectTicketsApi,
          page: page,
          pageSize: limitPerPage,
          closedDate: null,
          lastUpdatedOnOrAfter: lastUpdatedOnOrAfter,
          cancellationToken
        ).ConfigureAwait(false);
      projectTicketList.AddRange(result);
      if (projectTicketList.Count >= limitPerPage)
      {
        break;
      }

      page++;
    } while (result.Length == limitPerPage);

    return projectTicketList.ToArray();
  }

  /// <summary>
  /// Sorts the ids, splits them into groups of 100 and runs one paged query per group, so 250 ids
  /// make three queries of 100, 100 and 50. An empty collection makes no request and returns an
  /// empty array, and duplicate ids are sent as given.
  /// </summary>
  public async Task<TimeEntry[]> GetTimeEntriesByIdsAsync(
    Configuration configuration,
    IReadOnlyCollection<int> ids,
    CancellationToken cancellationToken
  )
  {
    var timeEntriesApi = new TimeEntriesApi(configuration);
    var timeEntries = new List<TimeEntry>();
    foreach (var chunk in ids.Order().Chunk(TimeEntryIdsPerRequest))
    {
      var result = await GetAllTimeEntriesAsync(timeEntriesApi, $"id in ({string.Join(",", chunk)})", cancellationToken).ConfigureAwait(false);
      timeEntries.AddRange(result);
    }

    return timeEntries.ToArray();
  }

  /// <summary>
  /// Builds one condition for entries of the given members that start within the date range and
  /// carry the marker suffix, then reads every page of matches.
  /// </summary>
  public Task<TimeEntry[]> GetMarkedTimeEntriesForRangeAsync(
    Configuration configuration,
    IReadOnlyCollection<string> memberIdentifiers,
    DateOnly from,
    DateOnly to,
    CancellationToken cancellationToken
  )
  {
    // The range starts at midnight of from and ends at 23:59:59 of to, because the "u" format
    // drops fractions of a second. The format also appends a Z to both times without converting
    // them.
    string dateConditional = $"timeStart>=[{from.ToDateTime(TimeOnly.MinValue):u}] and timeStart<[{to.ToDateTime(TimeOnly.MaxValue):u}]";
    // Wraps each identifier in double quotes as given, so two members a and b give "a","b".
    string inList = string.Join(",", memberIdentifiers.Select(m => $"\"{m}\""));
    var conditions = $"{dateConditional} and member/identifier in ({inList}) and {MarkedNotesCondition}";
    return GetAllTimeEntriesAsync(new TimeEntriesApi(configuration), conditions, cancellationToken);
  }

  /// <summary>
  /// Passes the entry straight to DataAccessApi and returns the entry that call gives back.
  /// </summary>
  public async Task<TimeEntry> CreateTimeEntry(
    Configuration configuration,
    TimeEntry timeEntry,
    CancellationToken cancellationToken
  )
  {
    var timeEntriesApi = new TimeEntriesApi(configuration);
    return await _dataAccessApi.DoCreateTimeEntry(timeEntriesApi, timeEntry, cancellationToken).ConfigureAwait(false);
  }

  /// <summary>
  /// Differs from UpdateTimeEntryNotesAsync only in the DataAccessApi call it makes: the full-entry
  /// update rather than the notes-only one.
  /// </summary>
  public async Task<TimeEntry> UpdateTimeEntryAsync(
    Configuration configuration,
    TimeEntry timeEntry,
    CancellationToken cancellationToken
  )
  {
    var timeEntriesApi = new TimeEntriesApi(configuration);
    return await _dataAccessApi.DoUpdateTimeEntryAsync(timeEntriesApi, timeEntry, cancellationToken)
      .ConfigureAwait(false);
  }

  public async Task<TimeEntry> UpdateTimeEntryNotesAsync(
    Configuration configuration,
    TimeEntry timeEntry,
    CancellationToken cancellationToken
  )
  {
    var timeEntriesApi = new TimeEntriesApi(configuration);
    return await _dataAccessApi.DoUpdateTimeEntryNotesAsync(timeEntriesApi, timeEntry, cancellationToken)
      .ConfigureAwait(false);
  }

  /// <summary>
  /// Deletes by id through DataAccessApi and returns nothing to the caller.
  /// </summary>
  public async Task DeleteTimeEntryAsync(
    Configuration configuration,
    int timeEntryId,
    CancellationToken cancellationToken
  )
  {
    var timeEntriesApi = new TimeEntriesApi(configuration);
    await _dataAccessApi.DoDeleteTimeEntryAsync(timeEntriesApi, timeEntryId, cancellationToken).ConfigureAwait(false);
  }

  /// <summary>
  /// Requests every page for the condition with a page size of 1000, stopping at the first page
  /// shorter than that. All pages are held in memory before the array is returned.
  /// </summary>
  private async Task<TimeEntry[]> GetAllTimeEntriesAsync(
    TimeEntriesApi timeEntriesApi,
    string? conditions,
    CancellationToken cancellationToken
  )
  {
    var timeEntries = new List<TimeEntry>();
    var page = 1;
    TimeEntry[] result;
    do
    {
      result = await _dataAccessApi.DoGetTimeEntriesAsync(timeEntriesApi, conditions, page, PageSize, cancellationToken)
        .ConfigureAwait(false);
      timeEntries.AddRange(result);
      page++;
    } while (result.Length == PageSize);

    return timeEntries.ToArray();
  }
}
