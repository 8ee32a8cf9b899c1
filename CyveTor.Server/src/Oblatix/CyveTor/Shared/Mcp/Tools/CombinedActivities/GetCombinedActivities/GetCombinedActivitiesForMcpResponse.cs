/*
 * Combined activities and the tables that they reference by ref values.
 */
namespace Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivities;

public record GetCombinedActivitiesForMcpResponse(string? Notes, McpTableModel? CombinedActivities, McpTableModel? Activities, McpTableModel? Timelines, McpTableModel? Groups, McpTableModel? Screenshots, McpTableModel? Environments);
