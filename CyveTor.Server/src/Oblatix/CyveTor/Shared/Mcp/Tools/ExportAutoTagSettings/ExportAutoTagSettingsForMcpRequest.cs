/*
 * Asks for the signed-in user's auto tag settings JSON.
 */
using Oblatix.CyveTor.Shared.Mcp.Mediators;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.ExportAutoTagSettings;

public record ExportAutoTagSettingsForMcpRequest : IMcpRequest<ExportAutoTagSettingsForMcpResponse>;
