/*
 * A timeline as the jobs read it: key, owner, type and schema, how it is shown, and its update
 * state.
 */
namespace Oblatix.CyveTor.Shared.Timelines;

public record Timeline(
    TimelineKey TimelineKey,
    int OwnerId,
    TimelineType TimelineType,
    string? SchemaName,
    string DisplayName,
    string? DeviceDisplayName,
    string Version,
    int CurrentChangeId,
    DateTime UpdatedUtcTime);
