/*
 * Pairs local and remote time entries by a key of user, charge target, date, billable flag and
 * notes, and returns ConnectWiseUpdate pairs of old and new entry. Both sides set means changed
 * hours, old only means delete, and new only means create. Matched locals are removed from a
 * dictionary, so the leftovers become creates.
 */
using Connectwise.Model;
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.LocalTime;
using Newtonsoft.Json;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.Update;

public static class UpdateFactory
{
    public static ConnectWiseUpdate[] CreateUpdates(LocalTimeEntry[] localEntries, Connectwise.Model.TimeEntry[] remoteEntries)
    {
        // Empty notes become null so that empty and null notes match; ToDictionary throws if two
        // local entries share a key.
        Dictionary<TimeEntryKey, LocalTimeEntry> localTimeEntries = localEntries.ToDictionary(lt => new TimeEntryKey(lt.ConnectWiseUserId, lt.ChargeToId, lt.ChargeToType, lt.Date, lt.Billable, string.IsNullOrEmpty(lt.Notes) ? null : lt.Notes));

        List<ConnectWiseUpdate> updates = [];

        foreach (var remoteEntry in remoteEntries)
        {
            var key = CreateKey(remoteEntry);
            // Remote ActualHours must be set; two-decimal rounding ignores tiny drift, so 1.001
            // and 1.0 both give 1.00 and cause no update.
            var rounded = CreateRounded(remoteEntry.ActualHours!.Value);

            if (localTimeEntries.TryGetValue(key, out var localEntry))
            {
                if (CreateRounded(localEntry.Duration.TotalHours) != rounded)
                {
                    // A JSON round-trip copy keeps the original remote entry unchanged for the
                    // pair.
                    var clonedEntry = JsonConvert.DeserializeObject<Connectwise.Model.TimeEntry>(remoteEntry.ToJson())!;
                    clonedEntry.ActualHours = localEntry.Duration.TotalHours;

                    updates.Add(new ConnectWiseUpdate(remoteEntry, clonedEntry));
                }

                // Removing the match keeps it out of the create step.
                localTimeEntries.Remove(key);
                continue;
            }

            updates.Add(new ConnectWiseUpdate(remoteEntry, null));
        }

        updates.AddRange(localTimeEntries.Select(x => new ConnectWiseUpdate(null, LocalTimeEntry.ToTimeEntry(x.Value with
        {
            Notes = string.IsNullOrEmpty(x.Value.Notes) ? CyveTorMarker.Value : x.Value.Notes + CyveTorMarker.Value
        }))));

        return [.. updates];
    }

    /// <summary>
    /// Builds the remote key to match the local one: the member identifier, the TimeStart date,
    /// Billable only for that exact option, and the notes without the marker that creates add.
    /// </summary>
    private static TimeEntryKey CreateKey(Connectwise.Model.TimeEntry remoteEntry)
    {
        var notes = remoteEntry.Notes?.EndsWith(CyveTorMarker.Value) == true ? remoteEntry.Notes[..^CyveTorMarker.Value.Length] : remoteEntry.Notes;
        return new TimeEntryKey(
            remoteEntry.Member.Identifier,
            remoteEntry.ChargeToId,
            remoteEntry.ChargeToType,
            DateOnly.FromDateTime(remoteEntry.TimeStart),
            remoteEntry.BillableOption.GetValueOrDefault() == Connectwise.Model.TimeEntry.BillableOptionEnum.Billable,
            string.IsNullOrEmpty(notes) ? null : notes
        );
    }

    private static decimal CreateRounded(double value)
    {
        return (decimal)Math.Round(value, 2);
    }

    private record TimeEntryKey(
        string UserIdentifier,
        int? ChargeToId,
        Connectwise.Model.TimeEntry.ChargeToTypeEnum? ChargeToType,
        DateOnly Date,
        bool Billable,
        string? Notes
    );
}
