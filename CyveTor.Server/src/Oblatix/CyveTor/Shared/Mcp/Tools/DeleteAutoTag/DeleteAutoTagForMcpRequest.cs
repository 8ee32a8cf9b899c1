/*
 * Asks to remove one auto tag, by id, from the signed-in user's auto tag settings.
 */
using Oblatix.CyveTor.Shared.Mcp.Mediators;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.DeleteAutoTag;

public record DeleteAutoTagForMcpRequest(string AutoTagId) : IMcpRequest;
