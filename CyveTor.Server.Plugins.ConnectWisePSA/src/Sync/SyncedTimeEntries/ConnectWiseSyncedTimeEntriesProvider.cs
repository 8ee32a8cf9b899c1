/*
 * Keeps which ConnectWise time entries the sync made, as one record of ids per day in
 * ConnectWiseSyncedTimeEntriesDatabase (the current tenant's records). Reads give the ids of the
 * days in a range; updates add the saved ids to their day's record and take the deleted ones out,
 * writing only the days that change.
 */
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.Update;
using Oblatix.CyveTor.Shared.TimeProviders;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.SyncedTimeEntries;

public class ConnectWiseSyncedTimeEntriesProvider(ConnectWiseSyncedTimeEntriesDatabase database, TimeProvider timeProvider)
{
    public async Task<HashSet<int>> GetSyncedTimeEntryIdsAsync(DateOnly from, DateOnly to, CancellationToken cancellationToken)
    {
        return (await database.GetAllAsync(cancellationToken).ConfigureAwait(false))
            .Where(d => d.Date >= from && d.Date <= to)
            .SelectMany(d => d.TimeEntryIds)
            .ToHashSet();
    }

    public async Task UpdateConnectWiseSyncedTimeEntriesAsync(
        ConnectWiseTimeEntrySave[] saved,
        ConnectWiseTimeEntrySave[]? deleted = null,
        CancellationToken cancellationToken = default)
    {
        deleted ??= [];
        var days = await database.GetAllAsync(cancellationToken).ConfigureAwait(false);
        foreach (var date in saved.Concat(deleted).Select(s => s.Date).Distinct())
        {
            var day = days.FirstOrDefault(d => d.Date == date) ?? new SyncedTimeEntriesByDay(0, date, [], null, null);
            var ids = day.TimeEntryIds
                .Union(saved.Where(s => s.Date == date).Select(s => s.TimeEntryId))
                .Except(deleted.Where(s => s.Date == date).Select(s => s.TimeEntryId))
                .ToArray();
            if (day.Id != 0 && ids.Order().SequenceEqual(day.TimeEntryIds.Order()))
            {
                continue;
            }

            await database.SaveAsync(day with { TimeEntryIds = ids, UpdatedUtcTime = timeProvider.GetUtcDateTimeNow() }, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
