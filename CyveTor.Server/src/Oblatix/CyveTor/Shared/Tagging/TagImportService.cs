/*
 * Copies the tags of one timeline into another. A tag is an activity's group over its interval;
 * activities without a group carry no tag and are not copied. When tags were added, the target's
 * change id goes up by one and its update time is set to now.
 */
using Microsoft.EntityFrameworkCore;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared.Entities;
using Oblatix.CyveTor.Shared.TimeProviders;
using Timeline = Oblatix.CyveTor.Shared.Timelines.Timeline;

namespace Oblatix.CyveTor.Shared.Tagging;

public class TagImportService(IDbContextFactory<ServerDbContext> dbContextFactory, TimeProvider timeProvider)
{
    public async Task ImportFromTimelineAsync(Timeline target, Timeline source, TagMode tagMode, CancellationToken cancellationToken)
    {
        await using var db = await dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var targetTimeline = await db.Timelines.Include(t => t.Activities)
            .SingleOrDefaultAsync(t => t.Key == target.TimelineKey.Value, cancellationToken).ConfigureAwait(false)
            ?? throw new NotFoundException($"Timeline {target.TimelineKey} not found!");
        var sourceTags = await db.TimelineActivities.AsNoTracking()
            .Where(a => a.Timeline!.Key == source.TimelineKey.Value && a.Group != null)
            .OrderBy(a => a.StartUtcTime)
            .ToArrayAsync(cancellationToken).ConfigureAwait(false);

        var added = 0;
        foreach (var tag in sourceTags)
        {
            // TagMode.Auto, the only mode: a tag the target holds already is not added twice.
            if (targetTimeline.Activities.Any(a => a.Group == tag.Group && a.StartUtcTime == tag.StartUtcTime && a.EndUtcTime == tag.EndUtcTime))
                continue;

            targetTimeline.Activities.Add(new TimelineActivity
            {
                StartUtcTime = tag.StartUtcTime,
                EndUtcTime = tag.EndUtcTime,
                Name = tag.Name,
                Notes = tag.Notes,
                Group = tag.Group
            });
            added++;
        }

        if (added == 0)
            return;

        targetTimeline.CurrentChangeId++;
        targetTimeline.UpdatedUtcTime = timeProvider.GetUtcDateTimeNow();
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }
}
