/*
 * The sync's own ConnectWise time entries for a range: Saved (the recorded ones, refreshed from the
 * marked ones), NotSaved (marked ones not recorded yet) and Marked (all entries whose notes end
 * with the marker). All is Saved and NotSaved: every entry that the sync owns.
 */
using Connectwise.Model;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.SyncedTimeEntries;

public record ConnectWiseOwnTimeEntries(TimeEntry[] Saved, TimeEntry[] NotSaved, TimeEntry[] Marked)
{
    public TimeEntry[] All => [.. Saved, .. NotSaved];
}
