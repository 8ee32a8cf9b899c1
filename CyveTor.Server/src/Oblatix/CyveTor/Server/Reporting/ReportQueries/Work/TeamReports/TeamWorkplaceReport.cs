/*
 * Splits one array of daily workplace summaries into a current and a previous period by date, and
 * wraps each period's subset as a workplace share so the two can be compared.
 */
using Oblatix.CyveTor.Server.Workplaces;
using Oblatix.CyveTor.Shared.Intervals;
using System;
using System.Linq;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.TeamReports;

public class TeamWorkplaceReport
{
    private readonly Interval<DateOnly> _currentPeriod;
    private readonly Interval<DateOnly> _previousPeriod;
    private readonly DayWorkplaceSummary[] _dayWorkplaceSummaries;

    public TeamWorkplaceReport(
        Interval<DateOnly> currentPeriod,
        Interval<DateOnly> previousPeriod,
        DayWorkplaceSummary[] dayWorkplaceSummaries)
    {
        _currentPeriod = currentPeriod;
        _previousPeriod = previousPeriod;
        _dayWorkplaceSummaries = dayWorkplaceSummaries;
    }

    public TeamDashboardWorkplacePeriodicalComparison GetComparison()
    {
        var currentPeriodShare = GetComparisonPeriod(_currentPeriod);
        var previousPeriodShare = GetComparisonPeriod(_previousPeriod);

        return new TeamDashboardWorkplacePeriodicalComparison(currentPeriodShare, previousPeriodShare);
    }

    private TeamDashboardWorkplacePeriodicalComparisonPeriod GetComparisonPeriod(Interval<DateOnly> period)
    {
        // Both Start and End are inclusive, so a day lying in both periods counts in both; for a
        // period of 1 to 7 March, a summary dated 7 March is kept. A period with no matching days
        // still gets an empty array.
        WorkplaceShare currentPeriodShare = WorkplaceShare.Create(
            _dayWorkplaceSummaries.Where(c => c.Date >= period.Start && c.Date <= period.End).ToArray());

        return new TeamDashboardWorkplacePeriodicalComparisonPeriod(currentPeriodShare);
    }
}
