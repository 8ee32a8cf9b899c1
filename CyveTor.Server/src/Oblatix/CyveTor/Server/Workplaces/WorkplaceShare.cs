/*
 * How the time of some days splits over workplaces: the time spent at each workplace, summed over
 * the days.
 */
namespace Oblatix.CyveTor.Server.Workplaces;

public record WorkplaceShare(IReadOnlyDictionary<string, TimeSpan> TimeByWorkplace)
{
    public static WorkplaceShare Create(DayWorkplaceSummary[] dayWorkplaceSummaries) => new(
        dayWorkplaceSummaries.SelectMany(d => d.TimeByWorkplace)
            .GroupBy(x => x.Key)
            .ToDictionary(g => g.Key, g => g.Aggregate(TimeSpan.Zero, (sum, x) => sum + x.Value)));
}
