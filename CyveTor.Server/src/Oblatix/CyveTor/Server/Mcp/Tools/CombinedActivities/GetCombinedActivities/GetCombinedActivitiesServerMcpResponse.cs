/*
 * Defines the structured result that the combined-activities tool returns to MCP clients. It is a
 * set of optional tables that point to one another by ref values. The combined activities table is
 * the root and references activities, which in turn reference timelines and groups. Screenshots
 * and environments tables are added only when those fields are requested. Each parameter's
 * Description attribute is the field documentation that clients see, so it describes table fields
 * rather than C# types.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivities;

namespace Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities.GetCombinedActivities;

public record GetCombinedActivitiesServerMcpResponse([Description("Result notes.")] string? Notes = null, [Description("Combined activities table. This is the main result table. Fields: startTime, endTime, activityRefs. activityRefs contains activity ref values (or is null when activity details were not requested). Includes screenshotRefs when screenshot fields are requested.")] McpTableModel? CombinedActivities = null, [Description("Activities table. Contains activities referenced by the parent table. Fields: ref, name, notes, groupRef, timelineRef.")] McpTableModel? Activities = null, [Description("Timelines table. Contains timelines referenced by activities table. Fields: ref, key, type. Includes environmentRef when environment fields are requested.")] McpTableModel? Timelines = null, [Description("Groups table. Contains groups referenced by activities table. Fields: ref, key, name, summaryType.")] McpTableModel? Groups = null, [Description("Screenshots table. Contains screenshots referenced by combined activities via screenshotRefs. Only returned when screenshot fields are requested. Fields: ref, sequence, time, width, height, fileSize, mimeType. Includes environmentRef when environment fields are requested.")] McpTableModel? Screenshots = null, [Description("Environments table. Contains environments referenced by timelines and screenshots via environmentRef. Only returned when environment fields are requested. Fields: ref, id. Cross-reference with the getEnvironments tool for full environment details.")] McpTableModel? Environments = null)
{
    // Copies each table from the mediator response into the matching constructor argument by
    // position, so the argument order must stay the same as the record's parameter order.
    public static GetCombinedActivitiesServerMcpResponse CreateFromMediatorResponse(GetCombinedActivitiesForMcpResponse response) => new(response.Notes, response.CombinedActivities, response.Activities, response.Timelines, response.Groups, response.Screenshots, response.Environments);
}
