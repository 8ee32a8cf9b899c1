/*
 * The timeline store on the server's database. Timelines are read as the jobs see them, and a
 * delete removes the timeline's activities with it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared.Timelines;
using TimelineEntity = Oblatix.CyveTor.Shared.Entities.Timeline;

namespace Oblatix.CyveTor.Server.Timelines;

public class TimelineService(IDbContextFactory<ServerDbContext> dbContextFactory, ILogger<TimelineService> logger) : ITimelineService
{
    /// <summary>
    /// Returns null when no row has the key; SingleOrDefaultAsync throws if more than one row
    /// shares it.
    /// </summary>
    public async Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken = default)
    {
        await using var db = await dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var timeline = await db.Timelines.AsNoTracking().SingleOrDefaultAsync(t => t.Key == timelineKey, cancellationToken).ConfigureAwait(false);
        return timeline == null ? null : ToTimeline(timeline);
    }

    public async Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken = default)
    {
        await using var db = await dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        // Rows are read untracked in Id order, then mapped in memory, so ToTimeline never has to
        // be translated into SQL.
        var timelines = await db.Timelines.AsNoTracking().OrderBy(t => t.Id).ToArrayAsync(cancellationToken).ConfigureAwait(false);
        return timelines.Select(ToTimeline).ToArray();
    }

    public async Task DeleteTimelineAsync(TimelineKey timelineKey, string reason, int? deletedByUserId = null, CancellationToken cancellationToken = default)
    {
        await using var db = await dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        // Activities go first, matched through their timeline's key, so none is left pointing at a
        // removed timeline. Each ExecuteDeleteAsync runs at once in the database, with no
        // SaveChanges and no change tracking. A key that matches nothing deletes no rows and is
        // still logged.
        await db.TimelineActivities.Where(a => a.Timeline!.Key == timelineKey.Value).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
        await db.Timelines.Where(t => t.Key == timelineKey.Value).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
        logger.LogInformation("Timeline {TimelineKey} deleted by user {UserId}: {Reason}", timelineKey, deletedByUserId, reason);
    }

    /// <summary>
    /// Enum.Parse is case-sensitive and throws ArgumentException when the stored Type text names no
    /// TimelineType member. TagTimelineReader maps its rows through this method too.
    /// </summary>
    public static Timeline ToTimeline(TimelineEntity timeline) => new(
        new TimelineKey(timeline.Key),
        timeline.UserId,
        Enum.Parse<TimelineType>(timeline.Type),
        timeline.SchemaName,
        timeline.DisplayName,
        timeline.DeviceDisplayName,
        timeline.Version,
        timeline.CurrentChangeId,
        timeline.UpdatedUtcTime);
}
