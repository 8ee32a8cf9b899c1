/*
 * Removes one auto tag, by id, from the settings JSON of the signed-in user's auto tag timeline
 * and saves the timeline; the rest of the settings stays as it was. An id that the settings don't
 * hold answers as a tool error.
 */
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Oblatix.CyveTor.Shared.Mcp.Tools.DeleteAutoTag;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Mcp.Tools.DeleteAutoTag;

public class DeleteAutoTagForMcpRequestHandler(IDbContextFactory<ServerDbContext> dbContextFactory, IUserAccessor userAccessor, TimeProvider timeProvider) : IMcpRequestHandler<DeleteAutoTagForMcpRequest>
{
    public async Task HandleAsync(DeleteAutoTagForMcpRequest request, CancellationToken cancellationToken)
    {
        await using var db = await dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var userId = userAccessor.User.Id;
        var timeline = await db.Timelines.SingleOrDefaultAsync(t => t.UserId == userId && t.Type == nameof(TimelineType.AutoTag), cancellationToken).ConfigureAwait(false);
        var settings = timeline?.Settings == null ? null : JsonNode.Parse(timeline.Settings);
        var autoTags = settings?["autoTags"]?.AsArray();
        var autoTag = autoTags?.FirstOrDefault(a => (string?)a?["id"] == request.AutoTagId)
            ?? throw new McpException($"The auto tag '{request.AutoTagId}' was not found.");

        autoTags.Remove(autoTag);
        timeline.Settings = settings.ToJsonString();
        timeline.UpdatedUtcTime = timeProvider.GetUtcDateTimeNow();
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }
}
