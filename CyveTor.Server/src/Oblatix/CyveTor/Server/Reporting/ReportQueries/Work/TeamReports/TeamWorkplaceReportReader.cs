/*
 * Loads the daily workplace summaries a team workplace report needs and hands them to
 * TeamWorkplaceReport. It caps the end of the data range at the current date. Under multitenancy
 * it narrows the requested users to the tenant's own user. It builds a report-viewing timeline
 * filter from the team and users, then reads one contiguous range from the previous period's start
 * to the capped end, so a single read serves both periods.
 */
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Server.Workplaces;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;
using JetBrains.Annotations;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.TeamReports;

public class TeamWorkplaceReportReader
{
    private readonly DayWorkplaceSummaryReader _dayWorkplaceSummaryReader;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly ITenantAccessor _tenantAccessor;
    private readonly TimelineFilterFactory _timelineFilterFactory;

    public TeamWorkplaceReportReader(
        [NotNull] DayWorkplaceSummaryReader dayWorkplaceSummaryReader,
        [NotNull] IMultitenancySettings multitenancySettings,
        [NotNull] ITenantAccessor tenantAccessor,
        [NotNull] TimelineFilterFactory timelineFilterFactory)
    {
        _dayWorkplaceSummaryReader = dayWorkplaceSummaryReader;
        _multitenancySettings = multitenancySettings;
        _tenantAccessor = tenantAccessor;
        _timelineFilterFactory = timelineFilterFactory;
    }

    public async Task<TeamWorkplaceReport> GetTeamReport(
        DateOnly currentDate,
        Interval<DateOnly> currentPeriod,
        Interval<DateOnly> previousPeriod,
        int? teamId,
        int[]? userIds,
        CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task("TeamReportReader.GetTeamReport");

        // Data never reaches past today: if the current period ends 31 March and currentDate is 15
        // March, the read stops at 15 March; if the period ends earlier, its own end is used.
        DateOnly activityDataPeriodTo = currentDate < currentPeriod.End ? currentDate : currentPeriod.End;

        #region Workplaces

        if (_multitenancySettings.Enabled)
        {
            if (!_tenantAccessor.Tenant.UserId.HasValue)
            {
                throw new InvalidOperationException("Tenant not set");
            }

            // Under multitenancy any passed userIds are discarded and only the tenant's own user
            // is requested, while teamId is still handed to the filter.
            userIds = [_tenantAccessor.Tenant.UserId.Value];
        }

        Func<Timeline, bool> timelineFilterByUsersTeam = await _timelineFilterFactory.CreateAsync(
            Operation.ReportsViewing,
            TimelineFilterUiFactory.CreateTimelineFilters(teamId, userIds),
            cancellationToken: cancellationToken);

        DayWorkplaceSummary[] dayWorkplaceSummaries;

        // If the previous period starts after the capped end, for example when both periods lie in
        // the future, no read is made and the report gets an empty array.
        if (previousPeriod.Start > activityDataPeriodTo)
        {
            dayWorkplaceSummaries = Array.Empty<DayWorkplaceSummary>();
        }
        else
        {
            dayWorkplaceSummaries = await _dayWorkplaceSummaryReader.GetAsync(
                    timelineFilterByUsersTeam,
                    previousPeriod.Start,
                    activityDataPeriodTo,
                    cancellationToken)
                .ToArrayAsync(cancellationToken)
                .ConfigureAwait(false);
        }

        #endregion Workplaces

        return new TeamWorkplaceReport(currentPeriod, previousPeriod, dayWorkplaceSummaries);
    }
}
