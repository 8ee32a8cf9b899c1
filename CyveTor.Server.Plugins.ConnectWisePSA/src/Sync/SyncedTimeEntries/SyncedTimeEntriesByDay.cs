/*
 * The ids of the ConnectWise time entries that the sync made for one day (Id 0 until stored).
 * Timestamp is the stored one that the record was read with, so a save over a newer copy fails.
 */
namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.SyncedTimeEntries;

public record SyncedTimeEntriesByDay(int Id, DateOnly Date, int[] TimeEntryIds, string? Timestamp, DateTime? UpdatedUtcTime)
{
    public SyncedTimeEntriesByDayDocument CreateDto(int? ownerId) => new()
    {
        Id = Id,
        OwnerId = ownerId,
        Timestamp = Timestamp,
        UpdatedUtcTime = UpdatedUtcTime,
        Date = Date,
        TimeEntryIds = TimeEntryIds
    };
}
