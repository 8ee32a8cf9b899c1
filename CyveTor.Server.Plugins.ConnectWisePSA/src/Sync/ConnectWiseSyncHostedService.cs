/*
 * Runs the ConnectWise sync for all users on an interval: it waits the minutes that the plug-in's
 * server-wide settings give (15 when unset, at least 1), then runs as the system (so authorized as admin),
 * and again. A failed run is logged and the next one still comes.
 */
using CyveTor.Server.Plugins.ConnectWisePSA.Settings;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync;

public class ConnectWiseSyncHostedService(
    SyncService syncService,
    GlobalAppSettings appSettings,
    IUserContextScopeFactory userContextScopeFactory,
    TimeProvider timeProvider,
    ILogger<ConnectWiseSyncHostedService> logger) : BackgroundService
{
    private const int DefaultSyncIntervalMinutes = 15;

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            var minutes = appSettings.GetSnapshotForGlobalScope().GetConnectWiseSettings()?.SyncIntervalMinutes ?? DefaultSyncIntervalMinutes;
            await Task.Delay(TimeSpan.FromMinutes(Math.Max(1, minutes)), timeProvider, stoppingToken).ConfigureAwait(false);

            using var _ = userContextScopeFactory.Create(OperatingUserContext.CreateSystem(UserContextSource.Scheduled));
            try
            {
                await syncService.SyncActivitiesToConnectWise(stoppingToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                logger.LogError(ex, "ConnectWise sync failed");
            }
        }
    }
}
