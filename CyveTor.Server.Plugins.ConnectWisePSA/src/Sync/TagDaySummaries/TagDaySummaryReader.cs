/*
 * Sums the users' tagged time per user, day and tag from the timeline store. Tagged time is every
 * activity with a group (the tag) in any timeline that the user owns; it counts on the local day
 * (the time provider's zone) that it starts on, whole, and only when that day is in the query's
 * range. The tag's ConnectWise charge target, billable flag and notes come from the plug-in's tag
 * combination of that tag (read through TagCombinationsCache); a tag without one gives a summary
 * with no ConnectWise data.
 */
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Oblatix.CyveTor.Server.Data;
using CyveTor.Server.Plugins.ConnectWisePSA.DataAccess;
using CyveTor.Server.Plugins.ConnectWisePSA.DataAccess.Models;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.TagDaySummaries;

public class TagDaySummaryReader(
    IDbContextFactory<ServerDbContext> dbContextFactory,
    TagCombinationsCache tagCombinationsCache,
    TimeProvider timeProvider)
{
    public async IAsyncEnumerable<TagDaySummary> GetAsync(
        TagDaySummaryQuery query,
        Dictionary<int, string> connectWiseUsersByServerUserId,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var tagCombinations = await tagCombinationsCache.GetAsync(cancellationToken).ConfigureAwait(false);
        var connectWiseByTag = (tagCombinations?.TagCombinations ?? [])
            .ToDictionary(c => c.Tag, c => c.CustomData?.ToObject<ConnectWiseTagCombinationCustomData>());

        var timeZone = timeProvider.LocalTimeZone;
        var fromUtc = TimeZoneInfo.ConvertTimeToUtc(query.From.ToDateTime(TimeOnly.MinValue), timeZone);
        var toUtc = TimeZoneInfo.ConvertTimeToUtc(query.To.ToDateTime(TimeOnly.MinValue), timeZone);

        await using var db = await dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var activities = await db.TimelineActivities
            .AsNoTracking()
            .Where(a => a.Group != null && a.StartUtcTime >= fromUtc && a.StartUtcTime < toUtc && query.UserIds.Contains(a.Timeline!.UserId))
            .Select(a => new { a.Timeline!.UserId, a.StartUtcTime, a.EndUtcTime, Tag = a.Group! })
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);

        var days = activities.GroupBy(a => (
            a.UserId,
            Date: DateOnly.FromDateTime(TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(a.StartUtcTime, DateTimeKind.Utc), timeZone)),
            a.Tag));
        foreach (var day in days.OrderBy(d => d.Key))
        {
            yield return new TagDaySummary(
                day.Key.UserId,
                connectWiseUsersByServerUserId[day.Key.UserId],
                day.Key.Date,
                day.Key.Tag,
                TimeSpan.FromTicks(day.Sum(a => (a.EndUtcTime - a.StartUtcTime).Ticks)),
                connectWiseByTag.GetValueOrDefault(day.Key.Tag));
        }
    }
}
