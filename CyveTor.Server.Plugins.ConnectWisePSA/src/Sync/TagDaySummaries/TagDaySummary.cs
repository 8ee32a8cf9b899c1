/*
 * A user's time with one tag on one day, with the user's ConnectWise member and the tag's
 * ConnectWise data (null when the tag has none).
 */
using CyveTor.Server.Plugins.ConnectWisePSA.DataAccess.Models;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.TagDaySummaries;

public record TagDaySummary(
    int UserId,
    string ConnectWiseUserId,
    DateOnly Date,
    string Tag,
    TimeSpan Duration,
    ConnectWiseTagCombinationCustomData? ConnectWise);
