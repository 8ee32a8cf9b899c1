/*
 * The markdown documentation of the auto tag settings JSON.
 */
namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetAutoTagsDocs;

public record GetAutoTagsDocsForMcpResponse(string Notes, string Documentation);
