/*
 * Copies tracked time into ConnectWise time entries, with every run inside one lock per service
 * instance so runs never overlap. SyncActivitiesToConnectWise uses a per-user counter to skip a
 * sync that another caller just finished for the same user. DoSyncActivitiesToConnectWise then
 * picks the users: the current user, or all users for an admin. When multitenancy is on and there
 * is no user context, it runs each user inside that user's own tenant scope.
 * DoSyncActivitiesToConnectWiseForTenant reads day summaries and existing ConnectWise entries,
 * records and tags existing entries, applies updates grouped by start and member, and writes a run
 * report.
 */
using System.Collections.Concurrent;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.Logging;
using CyveTor.Server.Plugins.ConnectWisePSA.DataAccess;
using CyveTor.Server.Plugins.ConnectWisePSA.Settings;
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.LocalTime;
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.SyncedTimeEntries;
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.TagDaySummaries;
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.Update;
using CyveTor.Server.Plugins.ConnectWisePSA.SyncReports;
using Oblatix.CyveTor.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync;

public class SyncService(
    IUserDatabase userDatabase,
    GlobalAppSettings appSettings,
    ILogger<SyncService> logger,
    TagDaySummaryReader daySummaryReader,
    ConnectWiseOwnTimeEntriesReader ownTimeEntriesReader,
    IUserAccessor userAccessor,
    IAuthorizationTokenAccessor authorizationTokenAccessor,
    UserContextFactory userContextFactory,
    IUserContextScopeFactory userContextScopeFactory,
    IMultitenancySettings multitenancySettings,
    IEncryptionService encryptionService,
    ConnectWiseUpdater connectWiseUpdater,
    ConnectWiseSyncedTimeEntriesProvider syncedTimeEntriesProvider,
    SyncReportService syncReportService,
        System.TimeProvider timeProvider)
{
    /// <summary>
    /// Count of completed syncs per server user id, raised after each sync finishes; it is read
    /// before the lock is taken, so it has to be a concurrent dictionary.
    /// </summary>
    private readonly ConcurrentDictionary<int, int> _lastUpdateByUserId = new();
    /// <summary>
    /// Serializes every sync run through this instance, whether per-user or for all users.
    /// </summary>
    private readonly AsyncLock _synchronizationLock = new();

    /// <summary>
    /// How far back a sync reaches from local today; an earlier configured start date is clamped to
    /// this.
    /// </summary>
    public static readonly int MaxSyncDays = 31;

    /// <summary>
    /// Example: the counter for user 7 reads 3 before waiting; the lock holder syncs user 7 and
    /// raises it to 4, so this call sees 4 and returns without syncing. A user never synced reads 0
    /// here, and any later value differs from it.
    /// </summary>
    public async Task SyncActivitiesToConnectWise(CancellationToken cancellationToken = default)
    {
        // If we are running per-user sync, take the current update counter while there is no lock. If there is
        // other thread within lock, this ensures that we know if the update has occurred when lock is acquired.
        var lastUserUpdateBeforeLock = userAccessor.HasValue
            ? _lastUpdateByUserId.GetValueOrDefault(userAccessor.User.UserId)
            : 0;

        using var _ = await _synchronizationLock.LockAsync(cancellationToken)
            .ConfigureAwait(false);

        // If per-user sync is running and it seems that another thread is already doing a per-user sync for
        // current user, then ignore.
        if (userAccessor.HasValue &&
            _lastUpdateByUserId.TryGetValue(userAccessor.User.UserId, out var lastUpdate) &&
            lastUpdate != lastUserUpdateBeforeLock)
        {
            return;
        }

        await DoSyncActivitiesToConnectWise(cancellationToken)
            .ConfigureAwait(false);
    }

    private async Task DoSyncActivitiesToConnectWise(CancellationToken cancellationToken = default)
    {
        ServerUser[] users;
        if (userAccessor.HasValue)
        {
            // In a user context only that user is synced, with no admin check.
            users = [userAccessor.User];
        }
        else
        {
            // Reading every user needs admin authorization on the current token.
            authorizationTokenAccessor.Token.AssertAuthorized(Operation.Admin);

            users = await userDatabase.GetAllUsersAsync(cancellationToken)
                .ConfigureAwait(false);
        }

        // If we got here without user accessor, that means that someone called us in application context but not in
        // tenant context. On multitenant environment, we need to force the tenant context before running methods
        // that use tenant database and because per-user sync writes to tenant database, we must sync each user in
        // a per-user tenant context.
        if (!userAccessor.HasValue && multitenancySettings.Enabled)
        {
            foreach (var user in users)
            {
                var userContext = await userContextFactory.CreateAsync(user, cancellationToken)
                    .ConfigureAwait(false);

                using (userContextScopeFactory.Create(userContext))
                {
                    await DoSyncActivitiesToConnectWiseForTenant([user], cancellationToken)
                        .ConfigureAwait(false);
                }

                // Raised as soon as this user's tenant sync finishes, so callers waiting to sync
                // this user return early.
                _lastUpdateByUserId.AddOrUpdate(user.UserId, 1, (_, oldValue) => oldValue + 1);
            }
        }
        else
        {
            // We are either already in a user context or not in multitenant environment, so we can run single
            // sync for all the users.
            await DoSyncActivitiesToConnectWiseForTenant(users, cancellationToken)
                .ConfigureAwait(false);

            // Counters rise even when the tenant sync returned early because syncing is disabled
            // or no user is mapped.
            foreach (var user in users)
            {
                _lastUpdateByUserId.AddOrUpdate(user.UserId, 1, (_, oldValue) => oldValue + 1);
            }
        }
    }

    private async Task DoSyncActivitiesToConnectWiseForTenant(ServerUser[] users, CancellationToken cancellationToken)
    {
        var settings = appSettings.GetSnapshot();
        var connectWiseSettings = settings.GetConnectWiseSettings();

        // A missing ConnectWise configuration counts as disabled.
        if (connectWiseSettings?.SyncToConnectWise != true)
        {
            return;
        }

        var connectWiseUsersByServerUserId = GetConnectWiseUsersByServerUserId(users);
        // Users without a configured ConnectWise identifier are absent from the map; when none
        // remain, nothing is read or reported.
        if (connectWiseUsersByServerUserId.Count == 0)
        {
            logger.LogDebug("No ConnectWise users configured");

            return;
        }

        // The finally block logs the end even when a step throws; the exception still propagates
        // and no report is written.
        try
        {
            logger.LogInformation("ConnectWise sync started");

            var syncStart = timeProvider.GetUtcDateTimeNow(DateTimeKind.Utc);

            var syncStartLimit = settings.GetConnectWiseSyncStartDate();
            var today = timeProvider.GetLocalToday();
            // Example: a configured start 10 days ago is kept; one 40 days ago, or none, becomes
            // 31 days ago.
            var maxSyncAge = today.AddDays(-MaxSyncDays);
            var fromDate = syncStartLimit == null || syncStartLimit.Value < maxSyncAge
                ? maxSyncAge
                : syncStartLimit.Value;

            logger.LogInformation($"ConnectWise sync: Syncing from {fromDate}");

            // The range ends at tomorrow, so today is covered.
            var request = new TagDaySummaryQuery(
                connectWiseUsersByServerUserId.Keys.ToArray(),
                fromDate,
                today.AddDays(1));

            var daySummaries = await daySummaryReader.GetAsync(request, connectWiseUsersByServerUserId.ToDictionary(
                    k => k.Key,
                    v => v.Value), cancellationToken)
                .ToArrayAsync(cancellationToken)
                .ConfigureAwait(false);

            logger.LogDebug("All day summaries " + daySummaries.ToJson(Newtonsoft.Json.Formatting.None));
            logger.LogInformation($"ConnectWise sync, syncing {daySummaries.Length} days summaries");

            var connectWiseConfig = ConnectWiseSdkConfigurationProvider
                .CreateConnectWiseApiConfigurationFromSettings(settings, encryptionService);
            // Several server users may map to one ConnectWise identifier, so identifiers are
            // deduplicated; this read stops at today while the summary query ends a day later.
            var ownTimeEntries = await ownTimeEntriesReader.ReadAsync(
                    connectWiseConfig,
                    connectWiseUsersByServerUserId.Values.Distinct().ToArray(),
                    fromDate,
                    today,
                    cancellationToken)
                .ConfigureAwait(false);

            // Entries the reader reports as not saved are stored with their start date and id
            // before tagging and updates run.
            var ownTimeEntrySaves = ownTimeEntries.NotSaved
                .Select(x => new ConnectWiseTimeEntrySave(
                    Date: x.TimeStart.ToDateOnly(),
                    TimeEntryId: x.Id))
                .ToArray();

            await syncedTimeEntriesProvider.UpdateConnectWiseSyncedTimeEntriesAsync(ownTimeEntrySaves, cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            // Marked entries get the CyveTor tag written to ConnectWise one at a time.
            foreach (var timeEntry in ownTimeEntries.Marked)
            {
                await connectWiseUpdater.UpdateTimeEntryWithCyveTorTagAsync(timeEntry, cancellationToken)
                    .ConfigureAwait(false);
            }

            var localTimeEntries = LocalTimeEntryFactory.CreateLocalTimeEntries(daySummaries);

            logger.LogDebug("ConnectWise sync: All local time entries " + localTimeEntries.ToJson(Newtonsoft.Json.Formatting.None));
            logger.LogInformation($"ConnectWise sync: Local time entries - entries: {localTimeEntries.Entries.Length}," +
                                 $" missing {localTimeEntries.Missing.Length}");

            // Updates are derived from the local entries and every ConnectWise entry read for the
            // range, not only the marked ones.
            var updates = UpdateFactory.CreateUpdates(localTimeEntries.Entries, ownTimeEntries.All);

            // The key uses the existing entry's start and member when there is one, otherwise the
            // new entry's; it holds the full start value, so different start times form separate
            // groups.
            var updatesByUser = updates
                .GroupBy(
                    x => new
                    {
                        Date = x.Before?.TimeStart ?? x.After.TimeStart,
                        UserId = x.Before?.Member.Identifier ?? x.After.Member.Identifier
                    });

            var syncReports = new List<ConnectWiseUpdateReport>();

            // Groups are sent one after another, and their reports are collected in order.
            foreach (var userUpdates in updatesByUser)
            {
                var reports = await connectWiseUpdater.UpdateAsync(userUpdates.ToArray(), cancellationToken)
                    .ToArrayAsync(cancellationToken)
                    .ConfigureAwait(false);

                syncReports.AddRange(reports);
            }

            var syncEnd = timeProvider.GetUtcNow().DateTime;

            // The report gets the local entries reported as missing, the user map and the run's
            // start and end times.
            await syncReportService.WriteSyncReportAndSaveAsync(
                    syncReports.ToArray(),
                    localTimeEntries.Missing,
                    connectWiseUsersByServerUserId,
                    syncStart,
                    syncEnd,
                    cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            logger.LogInformation("ConnectWise sync ended");
        }
    }

    private Dictionary<int, string> GetConnectWiseUsersByServerUserId(ServerUser[] users)
    {
        var connectWiseUsersByServerUserId = new Dictionary<int, string>();

        foreach (var user in users)
        {
            // Each user's ConnectWise user comes from that user's own settings scope.
            var userSettings = appSettings.GetSnapshot(SettingsScopes.User(user.UserId));
            var configuredUser = userSettings.GetConnectWiseUser();

            // Users with no configured ConnectWise user or a null identifier are left out; Add
            // throws if the same user id appears twice.
            if (configuredUser?.Identifier is not null)
            {
                connectWiseUsersByServerUserId.Add(user.UserId, configuredUser.Identifier);
            }
        }

        return connectWiseUsersByServerUserId;
    }
}
