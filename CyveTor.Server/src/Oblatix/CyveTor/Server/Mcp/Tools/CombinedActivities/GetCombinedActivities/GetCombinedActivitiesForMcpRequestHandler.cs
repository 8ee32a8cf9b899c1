/*
 * Reads a user's activities in a time range from the user's timelines and combines them: each
 * activity is clipped to the range, the range is cut at every start and end, and each piece that
 * some activities cover is one combined activity that refers to all of them. The activities, their
 * timelines and their groups (an activity's group text, per timeline type) follow as tables that
 * the combined activities point into by ref values. Screenshots and environments are not held by
 * this server, so those tables are never given.
 */
using Microsoft.EntityFrameworkCore;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivities;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities.GetCombinedActivities;

public class GetCombinedActivitiesForMcpRequestHandler(IDbContextFactory<ServerDbContext> dbContextFactory, IUserAccessor userAccessor) : IMcpRequestHandler<GetCombinedActivitiesForMcpRequest, GetCombinedActivitiesForMcpResponse>
{
    public async Task<GetCombinedActivitiesForMcpResponse> HandleAsync(GetCombinedActivitiesForMcpRequest request, CancellationToken cancellationToken)
    {
        var userId = request.UserId ?? userAccessor.User.Id;
        var (start, end) = (request.StartUtcTime, request.EndUtcTime);
        await using var db = await dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var query = db.TimelineActivities.AsNoTracking().Include(a => a.Timeline).Where(a => a.Timeline!.UserId == userId && a.StartUtcTime < end && a.EndUtcTime > start);
        if (request.TimelineKeys != null)
        {
            query = query.Where(a => request.TimelineKeys.Contains(a.Timeline!.Key));
        }

        var activities = await query.OrderBy(a => a.StartUtcTime).ThenBy(a => a.TimelineId).ToArrayAsync(cancellationToken).ConfigureAwait(false);
        var clipped = activities.Select(a => (Activity: a, Start: Max(Utc(a.StartUtcTime), start), End: Min(Utc(a.EndUtcTime), end))).ToArray();
        var times = clipped.SelectMany(c => new[] { c.Start, c.End }).Distinct().Order().ToArray();
        var blocks = times.Zip(times.Skip(1), (s, e) => (Start: s, End: e, Activities: clipped.Where(c => c.Start <= s && c.End >= e).Select(c => c.Activity).OrderBy(a => a.TimelineId).ToArray()))
            .Where(b => b.Activities.Length > 0)
            .ToArray();

        var fields = request.Fields;
        var details = fields == null || fields.Any(f => f.StartsWith("activities.") || f.StartsWith("timelines.") || f.StartsWith("groups."));
        var referenced = details ? blocks.SelectMany(b => b.Activities).DistinctBy(a => a.Id).ToArray() : [];
        var activityRefs = Refs(referenced.Select(a => a.Id));
        var timelines = referenced.Select(a => a.Timeline!).DistinctBy(t => t.Id).ToArray();
        var timelineRefs = Refs(timelines.Select(t => t.Id));
        var groups = referenced.Where(a => a.Group != null).Select(a => (a.Timeline!.Type, a.Group)).Distinct().ToArray();
        var groupRefs = Refs(groups);

        var combinedActivities = new McpTableModel(["startTime", "endTime", "activityRefs"], blocks.Select(b => new object?[] { b.Start, b.End, details ? b.Activities.Select(a => activityRefs[a.Id]).ToArray() : null }).ToArray());
        var notes = fields != null && fields.Any(f => f.StartsWith("screenshots.") || f.StartsWith("environments.")) ? "Screenshots and environments are not held by this server." : null;
        return details
            ? new GetCombinedActivitiesForMcpResponse(notes, combinedActivities,
                Table("activities", fields, referenced, ("ref", a => activityRefs[a.Id]), ("name", a => a.Name), ("notes", a => a.Notes), ("groupRef", a => a.Group == null ? null : groupRefs[(a.Timeline!.Type, a.Group)]), ("timelineRef", a => timelineRefs[a.TimelineId])),
                Table("timelines", fields, timelines, ("ref", t => timelineRefs[t.Id]), ("key", t => t.Key), ("type", t => t.Type)),
                Table("groups", fields, groups, ("ref", g => groupRefs[g]), ("key", g => g.Group), ("name", g => g.Group), ("summaryType", g => g.Type)),
                null, null)
            : new GetCombinedActivitiesForMcpResponse(notes, combinedActivities, null, null, null, null, null);
    }

    private static DateTime Utc(DateTime time) => DateTime.SpecifyKind(time, DateTimeKind.Utc);

    private static DateTime Max(DateTime a, DateTime b) => a > b ? a : b;

    private static DateTime Min(DateTime a, DateTime b) => a < b ? a : b;

    private static Dictionary<T, int> Refs<T>(IEnumerable<T> keys) where T : notnull => keys.Select((key, i) => (key, i)).ToDictionary(x => x.key, x => x.i + 1);

    /// <summary>
    /// The table's ref fields, with those of its other fields that were asked for (all when no
    /// fields were named).
    /// </summary>
    private static McpTableModel Table<T>(string table, string[]? requested, IEnumerable<T> items, params (string Field, Func<T, object?> Value)[] fields)
    {
        var kept = fields.Where(f => f.Field == "ref" || f.Field.EndsWith("Ref") || requested == null || requested.Contains($"{table}.{f.Field}")).ToArray();
        return new McpTableModel(kept.Select(f => f.Field).ToArray(), items.Select(item => kept.Select(f => f.Value(item)).ToArray()).ToArray());
    }
}
