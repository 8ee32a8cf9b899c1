/*
 * The workplace shares of a team's current and previous period, side by side.
 */
namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.TeamReports;

public record TeamDashboardWorkplacePeriodicalComparison(
    TeamDashboardWorkplacePeriodicalComparisonPeriod CurrentPeriod,
    TeamDashboardWorkplacePeriodicalComparisonPeriod PreviousPeriod);
