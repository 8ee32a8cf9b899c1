/*
 * Tests the team workplace report reader over two weekly periods, each test on a fresh server from
 * StartAsync so that settings such as multitenancy can differ. ReadAsync runs the reader inside a
 * user context scope and returns the period comparison. AssertShare compares a period's hours per
 * workplace. Each expected share is the sum of seeded hours of the users the context may read,
 * from workplace timelines only and up to Today.
 */
using Autofac;
using Microsoft.EntityFrameworkCore;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.TeamReports;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Entities;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests.Reporting;

public class TeamWorkplaceReportTests
{
    static readonly DateOnly Today = new(2024, 3, 14);
    static readonly Interval<DateOnly> Previous = new(new(2024, 3, 4), new(2024, 3, 10));
    /// <summary>
    /// Today falls inside Current, which is the week after Previous, so the current week counts
    /// only up to Today.
    /// </summary>
    static readonly Interval<DateOnly> Current = new(new(2024, 3, 11), new(2024, 3, 17));

    // a and b are in the team, c is not. a's "Activity" timeline is no workplace timeline; a's 15 March lies after today.
    static async Task<(ServerFactory, ServerUser A, ServerUser B, int TeamId)> StartAsync(bool multitenancy = false, bool aIsAdmin = false)
    {
        var server = new ServerFactory();
        // Settings must be set before Container is first resolved, because that starts the server
        // with them.
        if (multitenancy) server.Settings["Multitenancy:Enabled"] = "true";
        var users = server.Container.Resolve<IUserDatabase>();
        var a = await users.SaveAsync(new ServerUser { UserType = "CyveTor", UserKey = "a", Username = "a", IsAdmin = aIsAdmin });
        var b = await users.SaveAsync(new ServerUser { UserType = "CyveTor", UserKey = "b", Username = "b" });
        var c = await users.SaveAsync(new ServerUser { UserType = "CyveTor", UserKey = "c", Username = "c" });
        await using var db = await server.Container.Resolve<IDbContextFactory<ServerDbContext>>().CreateDbContextAsync();
        var team = new Team { Name = "t" };
        db.Teams.Add(team);
        // The team is saved first so that its generated Id exists for the UserTeam rows.
        await db.SaveChangesAsync();
        db.UserTeam.AddRange(new UserTeam { UserId = a.Id, TeamId = team.Id }, new UserTeam { UserId = b.Id, TeamId = team.Id });
        // In hours: a has Office 2 on day 10, Home 3 on day 11, and Office 5 on day 15, which lies
        // after Today. a's Activity timeline and c, who is outside the team, must not count. b's
        // lowercase "workplace" schema still counts, with Home 1 on day 5 and Office 4 on day 13.
        db.Timelines.AddRange(
            Timeline(a.Id, "Workplace", (10, 2, "Office"), (11, 3, "Home"), (15, 5, "Office")),
            Timeline(a.Id, "Activity", (12, 7, "Office")),
            Timeline(b.Id, "workplace", (5, 1, "Home"), (13, 4, "Office")),
            Timeline(c.Id, "Workplace", (12, 8, "Office")));
        await db.SaveChangesAsync();
        return (server, a, b, team.Id);
    }

    static Timeline Timeline(int userId, string schema, params (int Day, int Hours, string Group)[] activities) => new()
    {
        Key = Guid.NewGuid().ToString(), UserId = userId, Type = "User", SchemaName = schema, DisplayName = schema, Version = "1",
        Activities = activities.Select(x => new TimelineActivity
        {
            StartUtcTime = new DateTime(2024, 3, x.Day, 8, 0, 0), EndUtcTime = new DateTime(2024, 3, x.Day, 8 + x.Hours, 0, 0), Group = x.Group,
        }).ToList(),
    };

    static async Task<TeamDashboardWorkplacePeriodicalComparison> ReadAsync(ServerFactory server, OperatingUserContext context,
        int? teamId, int[]? userIds, DateOnly? today = null)
    {
        using var scope = server.Container.Resolve<IUserContextScopeFactory>().Create(context);
        var report = await server.Container.Resolve<TeamWorkplaceReportReader>()
            .GetTeamReport(today ?? Today, Current, Previous, teamId, userIds);
        return report.GetComparison();
    }

    /// <summary>
    /// With no pairs given, the period must have an empty share.
    /// </summary>
    static void AssertShare(TeamDashboardWorkplacePeriodicalComparisonPeriod period, params (string Workplace, int Hours)[] expected) =>
        Assert.Equal(expected.ToDictionary(x => x.Workplace, x => TimeSpan.FromHours(x.Hours)), period.Share.TimeByWorkplace);

    static OperatingUserContext System => OperatingUserContext.CreateSystem(UserContextSource.Startup);

    [Fact]
    public async Task TeamGetsTheWorkplaceShareOfEachPeriodUpToToday()
    {
        var (server, _, _, teamId) = await StartAsync();
        using var _s = server;

        var comparison = await ReadAsync(server, System, teamId, null);
        // Current is a's Home 3 plus b's Office 4, and Previous is a's Office 2 plus b's Home 1.
        // a's day 15 lies after Today and is left out.
        AssertShare(comparison.CurrentPeriod, ("Home", 3), ("Office", 4));
        AssertShare(comparison.PreviousPeriod, ("Office", 2), ("Home", 1));

        // With today before both periods, neither share holds any hours.
        var beforeBoth = await ReadAsync(server, System, teamId, null, new DateOnly(2024, 3, 1));
        AssertShare(beforeBoth.CurrentPeriod);
        AssertShare(beforeBoth.PreviousPeriod);
    }

    [Fact]
    public async Task NonAdminGetsOnlyTheirOwnTimelines()
    {
        var (server, _, b, teamId) = await StartAsync();
        using var _s = server;

        var comparison = await ReadAsync(server, await server.Container.Resolve<UserContextFactory>().CreateAsync(b), teamId, null);
        // Only b's own activities count: Office 4 now and Home 1 the week before.
        AssertShare(comparison.CurrentPeriod, ("Office", 4));
        AssertShare(comparison.PreviousPeriod, ("Home", 1));
    }

    [Fact]
    public async Task UnderMultitenancyOnlyTheTenantUserIsRead()
    {
        var (server, a, b, _) = await StartAsync(multitenancy: true, aIsAdmin: true);
        using var _s = server;

        // Under multitenancy the system context may not read the report and throws.
        await Assert.ThrowsAsync<InvalidOperationException>(() => ReadAsync(server, System, null, [b.Id]));

        var comparison = await ReadAsync(server, await server.Container.Resolve<UserContextFactory>().CreateAsync(a), null, [b.Id]);
        // Although b is asked for, a's numbers come back: Home 3 and Office 2 are a's hours, so
        // only the context user is read.
        AssertShare(comparison.CurrentPeriod, ("Home", 3));
        AssertShare(comparison.PreviousPeriod, ("Office", 2));
    }
}
