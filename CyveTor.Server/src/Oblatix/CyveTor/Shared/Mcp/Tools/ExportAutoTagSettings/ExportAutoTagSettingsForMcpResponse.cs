/*
 * The user's auto tag timelines, whose Settings hold the auto tag settings JSON; null when the
 * user has no auto tag timeline.
 */
using Oblatix.CyveTor.Shared.Entities;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.ExportAutoTagSettings;

public record ExportAutoTagSettingsForMcpResponse(string Notes, Timeline[] AutoTagSettings);
