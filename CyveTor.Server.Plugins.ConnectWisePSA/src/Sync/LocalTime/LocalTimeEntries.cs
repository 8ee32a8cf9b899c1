/*
 * The local time entries made from the day summaries, and the summaries left out because their tag
 * has no ConnectWise charge target (Missing).
 */
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.TagDaySummaries;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.LocalTime;

public record LocalTimeEntries(LocalTimeEntry[] Entries, TagDaySummary[] Missing);
