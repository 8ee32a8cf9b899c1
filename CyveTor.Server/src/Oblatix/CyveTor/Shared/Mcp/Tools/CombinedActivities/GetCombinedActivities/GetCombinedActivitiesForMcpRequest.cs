/*
 * Asks for a user's activities in a UTC time range, combined where they overlap: from the given
 * timelines (all of the user's when null), with the given table.field names (all activity,
 * timeline and group fields when null). A null UserId is the signed-in user.
 */
using Oblatix.CyveTor.Shared.Mcp.Mediators;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivities;

public record GetCombinedActivitiesForMcpRequest(int? UserId, DateTime StartUtcTime, DateTime EndUtcTime, string[] TimelineKeys, string[] Fields) : IMcpRequest<GetCombinedActivitiesForMcpResponse>;
