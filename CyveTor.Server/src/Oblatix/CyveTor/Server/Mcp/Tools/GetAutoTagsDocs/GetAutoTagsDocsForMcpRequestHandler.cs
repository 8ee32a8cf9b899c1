/*
 * Answers with the markdown documentation of the auto tag settings JSON, read from the file that
 * ships with the server (Mcp/AutoTagSettings.md beside the program).
 */
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetAutoTagsDocs;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetAutoTagsDocs;

public class GetAutoTagsDocsForMcpRequestHandler : IMcpRequestHandler<GetAutoTagsDocsForMcpRequest, GetAutoTagsDocsForMcpResponse>
{
    public async Task<GetAutoTagsDocsForMcpResponse> HandleAsync(GetAutoTagsDocsForMcpRequest request, CancellationToken cancellationToken)
    {
        var documentation = await File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "Mcp", "AutoTagSettings.md"), cancellationToken).ConfigureAwait(false);
        return new GetAutoTagsDocsForMcpResponse(null, documentation);
    }
}
