/*
 * One time interval of a timeline: when it started and ended, its name and notes, and the group
 * (tag) it belongs to.
 */
namespace Oblatix.CyveTor.Shared.Entities;

public class TimelineActivity
{
    public int Id { get; set; }
    public int TimelineId { get; set; }
    public Timeline? Timeline { get; set; }
    public DateTime StartUtcTime { get; set; }
    public DateTime EndUtcTime { get; set; }
    public string? Name { get; set; }
    public string? Notes { get; set; }
    public string? Group { get; set; }
}
