/*
 * Makes the ConnectWise SDK calls for DataProvider, one call per method, and builds their condition
 * strings. Charge codes created on or after a time: _info/dateEntered. Tickets with a closed date:
 * the open ones plus those closed on or after that date (UTC midnight), which is what "closed in
 * the last days" leaves to pick from; no closed date means no closed filter. Tickets updated on or
 * after a time: _info/lastUpdated. Times go out as [yyyy-MM-dd HH:mm:ssZ], as DataProvider writes
 * them. The full update replaces the entry by its id; the notes update sets only the notes.
 */
using Connectwise.Api;
using Connectwise.Model;

namespace CyveTor.Server.Plugins.ConnectWisePSA.DataAccess;

public class DataAccessApi
{
  public async Task<ChargeCode[]> DoGetChargeCodesAsync(
    ChargeCodesApi chargeCodesApi,
    int page,
    int pageSize,
    DateTime? createdOnOrAfter,
    CancellationToken cancellationToken
  )
  {
    var conditions = createdOnOrAfter is null ? null : $"_info/dateEntered>=[{createdOnOrAfter:u}]";
    return (await chargeCodesApi.GetChargeCodesAsync(conditions, page, pageSize, cancellationToken).ConfigureAwait(false)).ToArray();
  }

  public async Task<Ticket[]> DoGetServiceTicketsAsync(
    TicketsApi ticketsApi,
    int page,
    int pageSize,
    DateOnly? closedDate,
    DateTime? lastUpdatedOnOrAfter,
    CancellationToken cancellationToken
  )
  {
    var conditions = TicketConditions(closedDate, lastUpdatedOnOrAfter);
    return (await ticketsApi.GetTicketsAsync(conditions, page, pageSize, cancellationToken).ConfigureAwait(false)).ToArray();
  }

  public async Task<ProjectTicket[]> DoGetProjectTicketsAsync(
    ProjectTicketsApi projectTicketsApi,
    int page,
    int pageSize,
    DateOnly? closedDate,
    DateTime? lastUpdatedOnOrAfter,
    CancellationToken cancellationToken
  )
  {
    var conditions = TicketConditions(closedDate, lastUpdatedOnOrAfter);
    return (await projectTicketsApi.GetProjectTicketsAsync(conditions, page, pageSize, cancellationToken).ConfigureAwait(false)).ToArray();
  }

  public Task<MyMemberInfo> GetMyMemberInfo(MyMemberInfosApi myMemberInfosApi, CancellationToken cancellationToken)
  {
    return myMemberInfosApi.GetMyMemberInfoAsync(cancellationToken);
  }

  public async Task<MemberInfo[]> GetMembers(MemberInfosApi memberInfosApi, int pageSize, int page, CancellationToken cancellationToken)
  {
    return (await memberInfosApi.GetMemberInfosAsync(null, page, pageSize, cancellationToken).ConfigureAwait(false)).ToArray();
  }

  public async Task<TimeEntry[]> DoGetTimeEntriesAsync(
    TimeEntriesApi timeEntriesApi,
    string? conditions,
    int page,
    int pageSize,
    CancellationToken cancellationToken
  )
  {
    return (await timeEntriesApi.GetTimeEntriesAsync(conditions, page, pageSize, cancellationToken).ConfigureAwait(false)).ToArray();
  }

  public Task<TimeEntry> DoCreateTimeEntry(TimeEntriesApi timeEntriesApi, TimeEntry timeEntry, CancellationToken cancellationToken)
  {
    return timeEntriesApi.PostTimeEntryAsync(timeEntry, cancellationToken);
  }

  public Task<TimeEntry> DoUpdateTimeEntryAsync(TimeEntriesApi timeEntriesApi, TimeEntry timeEntry, CancellationToken cancellationToken)
  {
    return timeEntriesApi.PutTimeEntryAsync(timeEntry.Id, timeEntry, cancellationToken);
  }

  public Task<TimeEntry> DoUpdateTimeEntryNotesAsync(TimeEntriesApi timeEntriesApi, TimeEntry timeEntry, CancellationToken cancellationToken)
  {
    return timeEntriesApi.PatchTimeEntryAsync(timeEntry.Id, "notes", timeEntry.Notes, cancellationToken);
  }

  public Task DoDeleteTimeEntryAsync(TimeEntriesApi timeEntriesApi, int timeEntryId, CancellationToken cancellationToken)
  {
    return timeEntriesApi.DeleteTimeEntryAsync(timeEntryId, cancellationToken);
  }

  /// <summary>
  /// A closed date of 2026-03-02 gives (closedFlag=false or closedDate>=[2026-03-02 00:00:00Z]);
  /// an update time adds _info/lastUpdated>=[...]; neither gives no condition.
  /// </summary>
  private static string? TicketConditions(DateOnly? closedDate, DateTime? lastUpdatedOnOrAfter)
  {
    var conditions = new List<string>();
    if (closedDate is not null)
    {
      conditions.Add($"(closedFlag=false or closedDate>=[{closedDate.Value.ToDateTime(TimeOnly.MinValue):u}])");
    }

    if (lastUpdatedOnOrAfter is not null)
    {
      conditions.Add($"_info/lastUpdated>=[{lastUpdatedOnOrAfter:u}]");
    }

    return conditions.Count == 0 ? null : string.Join(" and ", conditions);
  }
}
