/*
 * Turns the team and users chosen in a report's view into timeline filters.
 */
namespace Oblatix.CyveTor.Server.Timelines.Filtering;

public static class TimelineFilterUiFactory
{
    public static TimelineFilters CreateTimelineFilters(int? teamId, int[]? userIds) => new(teamId, userIds);
}
