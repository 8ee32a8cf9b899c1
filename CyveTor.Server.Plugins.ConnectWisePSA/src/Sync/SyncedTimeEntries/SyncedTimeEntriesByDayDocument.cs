/*
 * The stored form of SyncedTimeEntriesByDay: the same values plus the owner (the tenant's user id,
 * null without multitenancy); id, owner and timestamp are filled from the document metadata.
 */
namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.SyncedTimeEntries;

public class SyncedTimeEntriesByDayDocument
{
    public int Id { get; set; }
    public int? OwnerId { get; set; }
    public string? Timestamp { get; set; }
    public DateTime? UpdatedUtcTime { get; set; }
    public DateOnly Date { get; set; }
    public int[] TimeEntryIds { get; set; } = [];

    public SyncedTimeEntriesByDay CreateFromDocument() => new(Id, Date, TimeEntryIds, Timestamp, UpdatedUtcTime);
}
