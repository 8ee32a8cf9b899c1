/*
 * Writes the report of a sync run to the log (counts of created, updated and deleted entries and
 * of the days of tagged time left out) and saves it as the last report in the current settings
 * scope (the tenant's under multitenancy, else the server-wide one), under its own key.
 */
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.TagDaySummaries;
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.Update;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Server.Plugins.ConnectWisePSA.SyncReports;

public class SyncReportService(GlobalAppSettings appSettings, ILogger<SyncReportService> logger)
{
    public const string SettingsKey = "connectWise.lastSyncReport";

    public async Task WriteSyncReportAndSaveAsync(
        ConnectWiseUpdateReport[] updates,
        TagDaySummary[] missing,
        Dictionary<int, string> connectWiseUsersByServerUserId,
        DateTime syncStart,
        DateTime syncEnd,
        CancellationToken cancellationToken)
    {
        logger.LogInformation(
            "ConnectWise sync report: {Created} created, {Updated} updated, {Deleted} deleted, {Missing} days of tagged time without a ConnectWise target",
            updates.Count(u => u.Type == UpdateType.Create),
            updates.Count(u => u.Type == UpdateType.Update),
            updates.Count(u => u.Type == UpdateType.Delete),
            missing.Length);

        using var updater = await appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
        updater.Update(SettingsKey, new SyncReport(syncStart, syncEnd, connectWiseUsersByServerUserId, updates, missing));
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }
}
