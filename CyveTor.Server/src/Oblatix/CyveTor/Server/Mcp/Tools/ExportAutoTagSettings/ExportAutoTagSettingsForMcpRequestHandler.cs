/*
 * Answers with the signed-in user's auto tag timelines, whose settings JSON the tool returns;
 * null when the user has none.
 */
using Microsoft.EntityFrameworkCore;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Oblatix.CyveTor.Shared.Mcp.Tools.ExportAutoTagSettings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Mcp.Tools.ExportAutoTagSettings;

public class ExportAutoTagSettingsForMcpRequestHandler(IDbContextFactory<ServerDbContext> dbContextFactory, IUserAccessor userAccessor) : IMcpRequestHandler<ExportAutoTagSettingsForMcpRequest, ExportAutoTagSettingsForMcpResponse>
{
    /// <summary>
    /// All of the user's auto tag timelines are returned, not just one, so more than one does not
    /// make the call fail. The query is read without tracking because nothing is saved. An empty
    /// result gives a message and null timelines instead of an empty array.
    /// </summary>
    public async Task<ExportAutoTagSettingsForMcpResponse> HandleAsync(ExportAutoTagSettingsForMcpRequest request, CancellationToken cancellationToken)
    {
        await using var db = await dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var userId = userAccessor.User.Id;
        // Type is compared with the enum member's name because timeline types are stored as text.
        var timelines = await db.Timelines.AsNoTracking().Where(t => t.UserId == userId && t.Type == nameof(TimelineType.AutoTag)).ToArrayAsync(cancellationToken).ConfigureAwait(false);
        return timelines.Length == 0
            ? new ExportAutoTagSettingsForMcpResponse("The user has no auto tag timeline.", null)
            : new ExportAutoTagSettingsForMcpResponse(null, timelines);
    }
}
