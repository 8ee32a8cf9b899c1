/*
 * The report of one sync run: when it started and ended (UTC), the ConnectWise member of each
 * synced server user, what each update did, and the tagged time left out for want of a ConnectWise
 * charge target.
 */
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.TagDaySummaries;
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.Update;

namespace CyveTor.Server.Plugins.ConnectWisePSA.SyncReports;

public record SyncReport(
    DateTime SyncStart,
    DateTime SyncEnd,
    Dictionary<int, string> ConnectWiseUsersByServerUserId,
    ConnectWiseUpdateReport[] Updates,
    TagDaySummary[] Missing);
