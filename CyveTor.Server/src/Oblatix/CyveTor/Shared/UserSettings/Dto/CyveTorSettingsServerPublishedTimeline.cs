/*
 * One timeline that the legacy server settings publish: its type (schema name) and its home,
 * where null means the device.
 */
namespace Oblatix.CyveTor.Shared.UserSettings.Dto;

public class CyveTorSettingsServerPublishedTimeline
{
    public string TimelineType { get; set; }
    public string? TimelineHome { get; set; }
}
