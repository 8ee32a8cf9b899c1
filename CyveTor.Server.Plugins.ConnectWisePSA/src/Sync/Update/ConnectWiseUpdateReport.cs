/*
 * What one update of the sync did: its kind, the entry before and after (the one ConnectWise gave
 * back; none after a delete).
 */
using Connectwise.Model;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.Update;

public record ConnectWiseUpdateReport(UpdateType Type, TimeEntry? Before, TimeEntry? After);
