/*
 * One period of a team's workplace comparison: its workplace share.
 */
using Oblatix.CyveTor.Server.Workplaces;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.TeamReports;

public record TeamDashboardWorkplacePeriodicalComparisonPeriod(WorkplaceShare Share);
