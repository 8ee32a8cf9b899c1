/*
 * Reads where users worked, day by day, from the timeline store. A workplace timeline is a user's
 * activity timeline (type User) whose schema name is "Workplace"; each of its activities is a
 * stretch of time spent at the workplace that the activity's group names (activities with no
 * group are left out). Only the timelines that the filter lets pass are read. An activity counts
 * whole on the UTC date of its start; the days from..to (both inclusive) are read, and a day with
 * no workplace time gives no summary. Summaries come in date order.
 */
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Workplaces;

public class DayWorkplaceSummaryReader(IDbContextFactory<ServerDbContext> dbContextFactory)
{
    public const string WorkplaceSchemaName = "Workplace";

    public async IAsyncEnumerable<DayWorkplaceSummary> GetAsync(
        Func<Timeline, bool> timelineFilter,
        DateOnly from,
        DateOnly to,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task("DayWorkplaceSummaryReader.GetAsync");

        await using var db = await dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var timelines = await db.Timelines.AsNoTracking().Where(t => t.Type == nameof(TimelineType.User))
            .ToArrayAsync(cancellationToken).ConfigureAwait(false);
        var timelineIds = timelines
            .Where(t => string.Equals(t.SchemaName, WorkplaceSchemaName, StringComparison.OrdinalIgnoreCase)
                        && timelineFilter(TimelineService.ToTimeline(t)))
            .Select(t => t.Id)
            .ToArray();

        var fromUtc = from.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc);
        var toUtcExclusive = to.AddDays(1).ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc);
        var activities = await db.TimelineActivities.AsNoTracking()
            .Where(a => timelineIds.Contains(a.TimelineId) && a.Group != null
                        && a.StartUtcTime >= fromUtc && a.StartUtcTime < toUtcExclusive)
            .ToArrayAsync(cancellationToken).ConfigureAwait(false);

        foreach (var day in activities.GroupBy(a => DateOnly.FromDateTime(a.StartUtcTime)).OrderBy(g => g.Key))
        {
            yield return new DayWorkplaceSummary(
                day.Key,
                day.GroupBy(a => a.Group!).ToDictionary(
                    g => g.Key,
                    g => g.Aggregate(TimeSpan.Zero, (sum, a) => sum + (a.EndUtcTime - a.StartUtcTime))));
        }
    }
}
