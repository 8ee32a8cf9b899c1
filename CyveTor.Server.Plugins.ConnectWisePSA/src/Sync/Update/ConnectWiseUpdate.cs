/*
 * Holds one update as an optional Before time entry and a required After entry.
 */
using Connectwise.Model;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.Update;

public record ConnectWiseUpdate(TimeEntry? Before, TimeEntry After);
