/*
 * Records a ConnectWise time entry id with the date it started.
 */
namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.Update;

public record ConnectWiseTimeEntrySave(DateOnly Date, int TimeEntryId)
{
}
