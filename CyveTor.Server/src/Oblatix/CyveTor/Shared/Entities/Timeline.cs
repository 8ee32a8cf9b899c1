/*
 * A timeline as stored in the timelines table: its key, its owner, its type and schema, how it is
 * shown, the device it came from, its version and change id, and the JSON settings that an auto
 * tag timeline holds.
 */
namespace Oblatix.CyveTor.Shared.Entities;

public class Timeline
{
    public int Id { get; set; }
    public string Key { get; set; } = "";
    public int UserId { get; set; }
    public string Type { get; set; } = "";
    public string? SchemaName { get; set; }
    public string DisplayName { get; set; } = "";
    public string? DeviceDisplayName { get; set; }
    public string Version { get; set; } = "";
    public int CurrentChangeId { get; set; }
    public DateTime UpdatedUtcTime { get; set; }
    public string? Settings { get; set; }
    public List<TimelineActivity> Activities { get; set; } = [];
}
