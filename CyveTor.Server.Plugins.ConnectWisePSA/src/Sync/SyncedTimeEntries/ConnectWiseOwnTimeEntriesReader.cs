/*
 * Collects three views of ConnectWise time entries for a date range and a set of members. It takes
 * the ids already recorded as synced from the synced-entries provider and loads those entries by
 * id. Separately, it loads the entries marked for the range and keeps only those whose notes end
 * with " [CyveTor]". Recorded entries are then refreshed from the marked ones, and marked
 * entries whose ids were never recorded are treated as not yet synced.
 */
using Connectwise.Client;
using Oblatix.CyveTor.Shared.Helpers;
using CyveTor.Server.Plugins.ConnectWisePSA.DataAccess;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.SyncedTimeEntries;

public class ConnectWiseOwnTimeEntriesReader
{
    private readonly IDataProvider _dataProvider;
    private readonly ConnectWiseSyncedTimeEntriesProvider _syncedTimeEntriesProvider;

    public ConnectWiseOwnTimeEntriesReader(IDataProvider dataProvider, ConnectWiseSyncedTimeEntriesProvider syncedTimeEntriesProvider)
    {
        _dataProvider = dataProvider;
        _syncedTimeEntriesProvider = syncedTimeEntriesProvider;
    }

    public async Task<ConnectWiseOwnTimeEntries> ReadAsync(
        Configuration configuration,
        IReadOnlyCollection<string> memberIdentifiers, 
        DateOnly from,
        DateOnly to,
        CancellationToken cancellationToken)
    {
        // Read cached synced time entries
        HashSet<int> savedIds = await _syncedTimeEntriesProvider.GetSyncedTimeEntryIdsAsync(from, to, cancellationToken).ConfigureAwait(false);

        // Read saved time entries
        var savedTimeEntries = await _dataProvider.GetTimeEntriesByIdsAsync(
            configuration,
            savedIds, 
            cancellationToken).ConfigureAwait(false);

        // Read marked (synced) time entries
        var markedTimeEntries = await _dataProvider.GetMarkedTimeEntriesForRangeAsync(
            configuration,
            memberIdentifiers, 
            from, 
            to, 
            cancellationToken).ConfigureAwait(false);

        // A null Notes falls to false through the ?? operator, so entries without notes are
        // dropped. The suffix check is case-sensitive and includes the leading space.
        var marked = markedTimeEntries
            .Where(t => t.Notes?.EndsWith(CyveTorMarker.Value) ?? false)
            .ToArray();

        // Update saved time entries with new data from ConnectWise marked data
        var updatedSavedTimeEntries = savedTimeEntries
            .Where(t => 
                memberIdentifiers.Contains(t.Member.Identifier) && 
                t.TimeStart.ToDateOnly() >= from && 
                t.TimeStart.ToDateOnly() <= to)
            .Select(t => marked.FirstOrDefault(m => m.Id == t.Id) ?? t)
            .ToArray();

        // Non-synced time entries
        var nonSyncedTimeEntries = marked
            .Where(t => !savedIds.Contains(t.Id))
            .ToArray();

        // The recorded set is limited to the given members and to a start date inside from..to
        // inclusive. If recorded id 7 is also marked, the marked copy replaces it, while recorded
        // id 8 with no marked match keeps its stored data. Marked id 9, which is not among the
        // recorded ids, goes only into the non-synced set. All marked entries are also passed
        // along in full.
        return new ConnectWiseOwnTimeEntries(updatedSavedTimeEntries, nonSyncedTimeEntries, marked);
    }
}
