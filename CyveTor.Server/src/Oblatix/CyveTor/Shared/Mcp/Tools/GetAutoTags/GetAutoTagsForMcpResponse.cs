/*
 * The auto tags that matched a get auto tags request.
 */
namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetAutoTags;

public record GetAutoTagsForMcpResponse(string Notes, AutoTagModel[] AutoTags);
