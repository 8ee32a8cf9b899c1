/*
 * What a timeline filter asks for: the timelines of a team's members and/or of listed users. A
 * part left null does not narrow; where both are set, a timeline's owner must meet both.
 */
namespace Oblatix.CyveTor.Server.Timelines.Filtering;

public record TimelineFilters(int? TeamId, int[]? UserIds);
