/*
 * Where the read users worked on one day: the time spent at each workplace.
 */
namespace Oblatix.CyveTor.Server.Workplaces;

public record DayWorkplaceSummary(DateOnly Date, IReadOnlyDictionary<string, TimeSpan> TimeByWorkplace);
