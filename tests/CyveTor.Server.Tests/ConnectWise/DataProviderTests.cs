/*
 * DataProvider's reads (and time entry writes) through DataAccessApi and the in-memory ConnectWise
 * stand-in, one fresh base path a test, with the clock fixed at Now.
 */
using Connectwise.Api;
using Connectwise.Client;
using Connectwise.Model;
using CyveTor.Server.Plugins.ConnectWisePSA.DataAccess;

namespace CyveTor.Server.Tests.ConnectWise;

public class DataProviderTests
{
    /// <summary>
    /// Every time these tests build is an offset from this instant. The last-hour and days-back
    /// windows therefore cut at the same place on every run.
    /// </summary>
    private static readonly DateTime Now = new(2026, 3, 10, 12, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a new base path. That gives it
    /// an empty in-memory data set that no other test touches.
    /// </summary>
    private readonly Configuration _cw = new() { BasePath = "https://cw.test/" + Guid.NewGuid() };
    /// <summary>
    /// FixedTime goes into DataProvider, so any GetUtcNow call it makes returns Now.
    /// </summary>
    private readonly DataProvider _provider = new(new DataAccessApi(), new FixedTime());
    private readonly CancellationToken _ct = CancellationToken.None;

    private sealed class FixedTime : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => Now;
    }

    /// <summary>
    /// Both dates get the same age, so a filter on entry date and a filter on last update see the
    /// record alike.
    /// </summary>
    private static RecordInfo Info(double hoursAgo) => new() { DateEntered = Now.AddHours(-hoursAgo), LastUpdated = Now.AddHours(-hoursAgo) };

    private static TimeEntry Entry(string member, DateTime start, string notes)
        => new() { Member = new MemberReference { Identifier = member }, TimeStart = start, ActualHours = 1, Notes = notes };

    [Fact]
    public async Task ChargeCodes_LimitStopsAtTwiceIt_LastHourKeepsNewOnes()
    {
        var api = new ChargeCodesApi(_cw);
        // Each code is posted with Id 0, so the store numbers them 1 to 7 in this order. The code
        // half an hour old is id 1.
        foreach (var hoursAgo in new[] { 0.5, 2, 3, 4, 5, 6, 7 })
        {
            await api.PostChargeCodeAsync(new ChargeCode { Info = Info(hoursAgo) });
        }

        // With a limit of 2, four rows are expected: twice the limit, not the limit itself.
        Assert.Equal(4, (await _provider.GetChargeCodesAsync(_cw, 2, _ct)).Length);
        // A limit of 0 is expected to cap nothing, so all seven come back.
        Assert.Equal(7, (await _provider.GetChargeCodesAsync(_cw, 0, _ct)).Length);
        // Only id 1, entered 30 minutes before Now, falls inside the last hour.
        Assert.Equal([1], (await _provider.GetChargeCodesForLastHour(_cw, null, _ct)).Select(c => c.Id));
    }

    [Fact]
    public async Task Members_SortedByIdentifier_AndMyMemberInfo()
    {
        // These get ids 1, 2 and 3 in the order carol, alice, bob. A result in alphabetical order
        // therefore shows the sort is by identifier, not by id.
        foreach (var identifier in new[] { "carol", "alice", "bob" })
        {
            await new MemberInfosApi(_cw).PostMemberInfoAsync(new MemberInfo { Identifier = identifier });
        }

        // My member info lives in its own table, apart from the member list posted above.
        await new MyMemberInfosApi(_cw).PutMyMemberInfoAsync(new MyMemberInfo { Identifier = "bob" });

        Assert.Equal(["alice", "bob", "carol"], (await _provider.GetMembers(_cw, _ct)).Select(m => m.Identifier));
        Assert.Equal("bob", (await _provider.GetMyMemberInfo(_cw, _ct)).Identifier);
    }

    [Fact]
    public async Task Tickets_Limit_ClosedInLastDays_LastHour()
    {
        // 1 open, updated 30 minutes ago; 2 closed 2 days ago; 3 closed 10 days ago; 4 open, updated 2 hours ago.
        foreach (var (closedDaysAgo, updatedHoursAgo) in new (int?, double)[] { (null, 0.5), (2, 3), (10, 3), (null, 2) })
        {
            // Each ticket goes into both tables, so service and project tickets both get ids 1 to
            // 4 in the order the existing comment lists them.
            var closedDate = closedDaysAgo is null ? (DateTime?)null : Now.AddDays(-closedDaysAgo.Value);
            await new TicketsApi(_cw).PostTicketAsync(new Ticket { ClosedFlag = closedDate != null, ClosedDate = closedDate, Info = Info(updatedHoursAgo) });
            await new ProjectTicketsApi(_cw).PostProjectTicketAsync(new ProjectTicket { ClosedFlag = closedDate != null, ClosedDate = closedDate, Info = Info(updatedHoursAgo) });
        }

        // With no day count and a limit of 5, ticket 3, closed ten days back, is left out. The
        // open tickets and the one closed two days back stay.
        Assert.Equal([1, 2, 4], (await _provider.GetServiceTickets(_cw, null, 5, _ct)).Select(t => t.Id));
        Assert.Equal([1, 2, 4], (await _provider.GetProjectsTickets(_cw, null, 5, _ct)).Select(t => t.Id));
        // With a count of 1, only ticket 1 is expected. Ticket 4 is open but updated two hours
        // ago, and it drops out too.
        Assert.Equal([1], (await _provider.GetServiceTickets(_cw, 1, null, _ct)).Select(t => t.Id));
        Assert.Equal([1], (await _provider.GetProjectsTickets(_cw, 1, null, _ct)).Select(t => t.Id));
        // Only ticket 1 was updated within the last hour, 30 minutes before Now.
        Assert.Equal([1], (await _provider.GetServiceTicketsForLastHour(_cw, null, _ct)).Select(t => t.Id));
        Assert.Equal([1], (await _provider.GetProjectsTicketsForLastHour(_cw, null, _ct)).Select(t => t.Id));
    }

    [Fact]
    public async Task TimeEntriesByIds_ReadsEveryChunk()
    {
        // The 150 entries get ids 1 to 150. That is six pages at the store's default of 25 rows a
        // page.
        for (var i = 0; i < 150; i++)
        {
            await _provider.CreateTimeEntry(_cw, Entry("alice", Now, "x"), _ct);
        }

        // The ids are asked for in descending order, plus 999, which does not exist. The result is
        // expected in ascending order with 999 simply missing, not an error.
        var ids = Enumerable.Range(1, 150).Reverse().Append(999).ToArray();
        Assert.Equal(Enumerable.Range(1, 150), (await _provider.GetTimeEntriesByIdsAsync(_cw, ids, _ct)).Select(t => t.Id));
        // An empty id list is expected to give an empty result.
        Assert.Empty(await _provider.GetTimeEntriesByIdsAsync(_cw, [], _ct));
    }

    [Fact]
    public async Task MarkedTimeEntries_ListedMembers_InRange_WithMarker()
    {
        // The seven entries below get ids 1 to 7 in list order.
        var day = new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc);
        TimeEntry[] entries =
        [
            Entry("alice", day, "work [CyveTor]"), // 1: first moment of the range
            Entry("bob", day.AddDays(6).AddHours(23), " [CyveTor]"), // 2: last day of the range
            Entry("carol", day.AddDays(2), "work [CyveTor]"), // member not listed
            Entry("alice", day.AddDays(7), "work [CyveTor]"), // after the range
            Entry("alice", day.AddMinutes(-1), "work [CyveTor]"), // before the range
            Entry("alice", day.AddDays(2), "work"), // not marked
            Entry("alice", day.AddDays(2), null),
        ];
        foreach (var entry in entries)
        {
            await _provider.CreateTimeEntry(_cw, entry, _ct);
        }

        // The range is given as whole days, first to seventh. Entry 2, at 23:00 on the seventh
        // day, counts. Entry 4, at midnight after it, and entry 5, one minute before the first, do
        // not. Carol is not in the list, and entries whose notes lack the marker or are null are
        // skipped.
        var marked = await _provider.GetMarkedTimeEntriesForRangeAsync(_cw, ["alice", "bob"], new DateOnly(2026, 3, 1), new DateOnly(2026, 3, 7), _ct);
        Assert.Equal([1, 2], marked.Select(t => t.Id));
    }
}
