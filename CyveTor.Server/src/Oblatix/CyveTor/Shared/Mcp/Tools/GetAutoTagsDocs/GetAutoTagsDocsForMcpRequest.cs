/*
 * Asks for the markdown documentation of the auto tag settings JSON.
 */
using Oblatix.CyveTor.Shared.Mcp.Mediators;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetAutoTagsDocs;

public record GetAutoTagsDocsForMcpRequest : IMcpRequest<GetAutoTagsDocsForMcpResponse>;
