/*
 * One auto tag of a user's auto tag settings, as the settings JSON holds it (see
 * Mcp/AutoTagSettings.md). Rules are kept as the JSON gives them.
 */
using System.Text.Json;

namespace Oblatix.CyveTor.Shared.Mcp.Tools;

public record AutoTagModel
{
    public string Id { get; init; }
    public string Name { get; init; }
    public string Notes { get; init; }
    public bool IsBillable { get; init; }
    public string Color { get; init; }
    public string AutoTagType { get; init; }
    public string ApplyTo { get; init; }
    public string[] ApplyToTheseAutoTags { get; init; }
    public bool IsEnabled { get; init; }
    public JsonElement[] Rules { get; init; }
}
