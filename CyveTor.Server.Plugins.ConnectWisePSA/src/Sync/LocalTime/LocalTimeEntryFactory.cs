/*
 * Makes the local time entries from the day summaries: summaries of the same ConnectWise member,
 * charge target, day, billable flag and notes (empty notes counting as none) are summed into one
 * entry. Summaries whose tag has no ConnectWise data are returned as missing.
 */
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.TagDaySummaries;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.LocalTime;

public static class LocalTimeEntryFactory
{
    public static LocalTimeEntries CreateLocalTimeEntries(TagDaySummary[] daySummaries)
    {
        var entries = daySummaries
            .Where(s => s.ConnectWise != null)
            .GroupBy(s => new LocalTimeEntry(
                s.ConnectWiseUserId,
                s.ConnectWise!.ChargeToId,
                s.ConnectWise.ChargeToType,
                s.Date,
                s.ConnectWise.Billable,
                string.IsNullOrEmpty(s.ConnectWise.Notes) ? null : s.ConnectWise.Notes,
                TimeSpan.Zero))
            .Select(g => g.Key with { Duration = TimeSpan.FromTicks(g.Sum(s => s.Duration.Ticks)) })
            .ToArray();

        return new LocalTimeEntries(entries, daySummaries.Where(s => s.ConnectWise == null).ToArray());
    }
}
