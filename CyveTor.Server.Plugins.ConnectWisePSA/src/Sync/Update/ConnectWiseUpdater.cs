/*
 * Writes the sync's changes to ConnectWise, with the connection made from the current settings.
 * UpdateAsync carries out each update in turn: no entry before creates the entry after and records
 * its id for its day, no entry after deletes the entry before and takes its id out of the records,
 * both replace the entry. Each yields a report; a failing call throws and stops the run.
 * UpdateTimeEntryWithCyveTorTagAsync appends the marker to an entry's notes (a notes-only update)
 * when they don't already end with it.
 */
using System.Runtime.CompilerServices;
using Connectwise.Model;
using CyveTor.Server.Plugins.ConnectWisePSA.DataAccess;
using CyveTor.Server.Plugins.ConnectWisePSA.Settings;
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.SyncedTimeEntries;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.Update;

public class ConnectWiseUpdater(
    IDataProvider dataProvider,
    GlobalAppSettings appSettings,
    IEncryptionService encryptionService,
    ConnectWiseSyncedTimeEntriesProvider syncedTimeEntriesProvider)
{
    public async Task UpdateTimeEntryWithCyveTorTagAsync(TimeEntry timeEntry, CancellationToken cancellationToken)
    {
        if (timeEntry.Notes?.EndsWith(CyveTorMarker.Value) == true)
        {
            return;
        }

        timeEntry.Notes += CyveTorMarker.Value;
        await dataProvider.UpdateTimeEntryNotesAsync(CreateConfiguration(), timeEntry, cancellationToken).ConfigureAwait(false);
    }

    public async IAsyncEnumerable<ConnectWiseUpdateReport> UpdateAsync(
        ConnectWiseUpdate[] updates,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var configuration = CreateConfiguration();
        foreach (var update in updates)
        {
            var type = update.Before == null ? UpdateType.Create : update.After == null ? UpdateType.Delete : UpdateType.Update;
            var after = await ApplyAsync(configuration, type, update, cancellationToken).ConfigureAwait(false);
            yield return new ConnectWiseUpdateReport(type, update.Before, after);
        }
    }

    private async Task<TimeEntry?> ApplyAsync(Connectwise.Client.Configuration configuration, UpdateType type, ConnectWiseUpdate update, CancellationToken cancellationToken)
    {
        switch (type)
        {
            case UpdateType.Create:
                var created = await dataProvider.CreateTimeEntry(configuration, update.After, cancellationToken).ConfigureAwait(false);
                await syncedTimeEntriesProvider.UpdateConnectWiseSyncedTimeEntriesAsync(
                        [new ConnectWiseTimeEntrySave(created.TimeStart.ToDateOnly(), created.Id)],
                        cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
                return created;
            case UpdateType.Delete:
                await dataProvider.DeleteTimeEntryAsync(configuration, update.Before!.Id, cancellationToken).ConfigureAwait(false);
                await syncedTimeEntriesProvider.UpdateConnectWiseSyncedTimeEntriesAsync(
                        [],
                        [new ConnectWiseTimeEntrySave(update.Before.TimeStart.ToDateOnly(), update.Before.Id)],
                        cancellationToken)
                    .ConfigureAwait(false);
                return null;
            default:
                return await dataProvider.UpdateTimeEntryAsync(configuration, update.After, cancellationToken).ConfigureAwait(false);
        }
    }

    private Connectwise.Client.Configuration CreateConfiguration()
        => ConnectWiseSdkConfigurationProvider.CreateConnectWiseApiConfigurationFromSettings(appSettings.GetSnapshot(), encryptionService);
}
