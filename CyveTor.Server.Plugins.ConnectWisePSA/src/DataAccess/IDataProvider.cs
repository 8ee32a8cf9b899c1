/*
 * Contract for the ConnectWise reads and writes that DataProvider implements. Every method takes
 * the caller's Configuration, so one provider can serve any connection.
 */
using Connectwise.Client;
using Connectwise.Model;

namespace CyveTor.Server.Plugins.ConnectWisePSA.DataAccess;

public interface IDataProvider
{
  /// <summary>
  /// In DataProvider, a ticketsLimit of 0 or null means no limit.
  /// </summary>
  Task<ChargeCode[]> GetChargeCodesAsync(Configuration configuration, int? ticketsLimit, CancellationToken cancellationToken);

  Task<MyMemberInfo> GetMyMemberInfo(Configuration configuration, CancellationToken cancellationToken);

  Task<MemberInfo[]> GetMembers(Configuration configuration, CancellationToken cancellationToken);

  Task<Ticket[]> GetServiceTickets(Configuration configuration, int? ticketsLimit, int? closedInLastDays, CancellationToken cancellationToken);

  Task<ProjectTicket[]> GetProjectsTickets(Configuration configuration, int? ticketsLimit, int? closedInLastDays, CancellationToken cancellationToken);

  Task<ChargeCode[]> GetChargeCodesForLastHour(Configuration configuration, int? ticketsLimit, CancellationToken cancellationToken);

  Task<Ticket[]> GetServiceTicketsForLastHour(Configuration configuration, int? ticketsLimit, CancellationToken cancellationToken);

  Task<ProjectTicket[]> GetProjectsTicketsForLastHour(Configuration configuration, int? ticketsLimit, CancellationToken cancellationToken);

  Task<TimeEntry[]> GetTimeEntriesByIdsAsync(
    Configuration configuration,
    IReadOnlyCollection<int> ids,
    CancellationToken cancellationToken
  );

  /// <summary>
  /// Returns only entries for the listed members that start within the date range and whose notes
  /// end in the marker text.
  /// </summary>
  Task<TimeEntry[]> GetMarkedTimeEntriesForRangeAsync(
    Configuration configuration,
    IReadOnlyCollection<string> memberIdentifiers,
    DateOnly from,
    DateOnly to,
    CancellationToken cancellationToken
  );

  /// <summary>
  /// Create, update and delete each make a single service call, and create and update return the
  /// entry the service gives back.
  /// </summary>
  Task<TimeEntry> CreateTimeEntry(Configuration configuration, TimeEntry timeEntry, CancellationToken cancellationToken);

  Task<TimeEntry> UpdateTimeEntryAsync(Configuration configuration, TimeEntry timeEntry, CancellationToken cancellationToken);

  Task<TimeEntry> UpdateTimeEntryNotesAsync(Configuration configuration, TimeEntry timeEntry, CancellationToken cancellationToken);

  Task DeleteTimeEntryAsync(Configuration configuration, int timeEntryId, CancellationToken cancellationToken);
}
