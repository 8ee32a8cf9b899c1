/*
 * Exposes combined-activity retrieval as a read-only MCP tool. A call first turns the caller's
 * user identifier into a numeric user id. It then builds a mediator request from the tool request
 * and that id, sends it through the shared mediator, and maps the reply into the server's response
 * record. The tool keeps no state beyond its two injected services, and the same cancellation
 * token is passed to both awaited steps.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Server.Mcp.Tools.UserFilters;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities.GetCombinedActivities;
using ModelContextProtocol.Server;

namespace Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities.GetCombinedActivities;

[McpServerToolType]
public class GetCombinedActivitiesServerMcpTool
{
    private readonly IMcpMediator _mcpMediator;
    private readonly McpUserIdResolver _userIdResolver;

    public GetCombinedActivitiesServerMcpTool(IMcpMediator mcpMediator, McpUserIdResolver userIdResolver)
    {
        _mcpMediator = mcpMediator;
        _userIdResolver = userIdResolver;
    }

    /// <summary>
    /// The flags mark the tool as read-only, non-destructive and closed-world, and the description
    /// text is what assistants read to decide when and how to call it.
    /// </summary>
    [McpServerTool(Title="Get combined activities", UseStructuredContent=true, ReadOnly=true, Destructive=false, OpenWorld=false)]
    [Description("Returns combined activities from multiple timelines for the specified time range. Useful for getting activity details." +
        "Before using this tool it is suggested to use get timeline and summary types tool. " +
        "Activities are merged by time intervals to show overlapping activities. " +
        "A lot of data can be returned. " +
        "Use this method only when activity details are needed. " +
        "Use filtering and fields to limit the amount of returned data. " +
        "Draft tag activities are excluded unless includeDrafts is true.\n" +
        "## Data Model\n" +
        "Results are combined activities where multiple activities overlap. Each combined activity has a time range (startTime, endTime) and an activityRefs array containing one activity from each active timeline during that time. " +
        "Activities from different timeline types have different available fields - check get timeline and summary types tool for available fields. " +
        "When screenshot fields are requested, combined activities also include a screenshotRefs array with screenshots taken during that time block.")]
    public async Task<GetCombinedActivitiesServerMcpResponse> GetCombinedActivities(GetCombinedActivitiesServerMcpRequest request, CancellationToken cancellationToken = default)
    {
        // The id is resolved before the mediator request is built because the request factory
        // takes the resolved id as an argument.
        int? userIdFromKey = await _userIdResolver.ResolveAsync(request.UserId, cancellationToken);

        GetCombinedActivitiesForMcpRequest mediatorRequest = request.CreateMediatorRequest(userIdFromKey);

        GetCombinedActivitiesForMcpResponse response = await _mcpMediator.SendAsync(mediatorRequest, cancellationToken);

        return GetCombinedActivitiesServerMcpResponse.CreateFromMediatorResponse(response);
    }
}
