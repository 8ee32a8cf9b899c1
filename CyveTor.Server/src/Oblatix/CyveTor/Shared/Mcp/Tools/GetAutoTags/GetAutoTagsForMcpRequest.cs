/*
 * Asks for the signed-in user's auto tags, by ids and/or by an OData $filter; none of them given
 * asks for all.
 */
using Oblatix.CyveTor.Shared.Mcp.Mediators;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetAutoTags;

public record GetAutoTagsForMcpRequest(string[] AutoTagIds, string Filter) : IMcpRequest<GetAutoTagsForMcpResponse>;
