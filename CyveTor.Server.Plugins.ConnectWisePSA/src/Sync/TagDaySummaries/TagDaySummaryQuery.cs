/*
 * Which tagged time to sum: the server users' ids and the days from From up to, not including, To.
 */
namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.TagDaySummaries;

public record TagDaySummaryQuery(int[] UserIds, DateOnly From, DateOnly To);
