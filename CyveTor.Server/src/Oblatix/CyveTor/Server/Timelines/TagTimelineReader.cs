/*
 * Finds a user's tag timeline in the timeline store: for the Server access type, the first
 * (oldest) timeline of type ServerTag that the user owns.
 */
using Microsoft.EntityFrameworkCore;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Timelines;

public class TagTimelineReader(IDbContextFactory<ServerDbContext> dbContextFactory) : ITagTimelineReader
{
    public async Task<Timeline?> GetTagTimelineAsync(int ownerId, TimelineAccessType accessType, CancellationToken cancellationToken = default)
    {
        var type = accessType switch
        {
            TimelineAccessType.Server => nameof(TimelineType.ServerTag),
            _ => throw new ArgumentOutOfRangeException(nameof(accessType), accessType, null)
        };

        await using var db = await dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var timeline = await db.Timelines.AsNoTracking()
            .Where(t => t.UserId == ownerId && t.Type == type)
            .OrderBy(t => t.Id)
            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        return timeline == null ? null : TimelineService.ToTimeline(timeline);
    }
}
