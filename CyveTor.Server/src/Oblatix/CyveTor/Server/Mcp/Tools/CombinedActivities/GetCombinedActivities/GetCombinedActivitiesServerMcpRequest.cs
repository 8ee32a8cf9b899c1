/*
 * The arguments of the get combined activities tool: the time range, whose activities (a user key,
 * the signed-in user when null), from which timelines and with which table fields. The Description
 * texts are the parameter help that clients see.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivities;

namespace Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities.GetCombinedActivities;

public record GetCombinedActivitiesServerMcpRequest(
    [Description("Start of the time range (ISO 8601, e.g. 2025-03-01T00:00:00Z).")] DateTimeOffset StartTime,
    [Description("End of the time range (ISO 8601), exclusive.")] DateTimeOffset EndTime,
    [Description("Optional user key of the user whose activities to return; the current user when null.")] string? UserId = null,
    [Description("Optional timeline keys to read; all of the user's timelines when null.")] string[]? TimelineKeys = null,
    [Description("Optional fields to return, as table.field: activities.name, activities.notes, timelines.key, timelines.type, groups.key, groups.name, groups.summaryType, screenshots.<field>, environments.<field>. Ref fields always come with their table. When null: every field of the activities, timelines and groups tables. Without an activities, timelines or groups field, activityRefs is null and those tables are left out.")] string[]? Fields = null)
{
    public GetCombinedActivitiesForMcpRequest CreateMediatorRequest(int? userId) => new(userId, StartTime.UtcDateTime, EndTime.UtcDateTime, TimelineKeys, Fields);
}
