/*
 * The ConnectWise sync through the started program: tagged time put into the database, the
 * plug-in's settings put in through a global updater pointing at a stand-in base path of the test's
 * own, and the time entries checked in the stand-in.
 */
using Autofac;
using Connectwise.Api;
using Connectwise.Client;
using Connectwise.Model;
using CyveTor.Server.Plugins.ConnectWisePSA.DataAccess;
using CyveTor.Server.Plugins.ConnectWisePSA.DataAccess.Models;
using CyveTor.Server.Plugins.ConnectWisePSA.Settings;
using CyveTor.Server.Plugins.ConnectWisePSA.Sync;
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.SyncedTimeEntries;
using CyveTor.Server.Plugins.ConnectWisePSA.SyncReports;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Entities;
using Oblatix.CyveTor.Shared.Users;
using static Connectwise.Model.TimeEntry;

namespace CyveTor.Server.Tests.ConnectWise;

public sealed class SyncTests : IDisposable
{
    /// <summary>
    /// The date comes from the local clock because TrackAsync turns local hours into UTC, so the
    /// tracked days are local days.
    /// </summary>
    private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.Now);
    private static readonly DateOnly Yesterday = Today.AddDays(-1);
    /// <summary>
    /// ServerFactory starts the whole program for this test. Dispose stops it.
    /// </summary>
    private readonly ServerFactory _factory = new();
    /// <summary>
    /// SetUpAsync writes this base path into the plug-in settings. The plug-in and the test's own
    /// api objects then share one in-memory data set.
    /// </summary>
    private readonly Configuration _cw = new() { BasePath = "https://cw.test/" + Guid.NewGuid() };

    public void Dispose() => _factory.Dispose();

    private T Resolve<T>() where T : notnull => _factory.Container.Resolve<T>();

    /// <summary>
    /// Writes the plug-in settings into global scope, and none of it counts until CommitAsync. The
    /// tag combinations map Support to ticket 5 and Project to ticket 7.
    /// </summary>
    private async Task SetUpAsync(bool syncToConnectWise = true, bool tagCombinations = true)
    {
        using var updater = await Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
        // The private key is stored encrypted with TripleDesCipher, the way the plug-in expects
        // it.
        updater.Update(ConnectWiseSettingsSnapshotExtensions.SettingsKey,
            new ConnectWiseSettings(syncToConnectWise, _cw.BasePath, "company", "public", TripleDesCipher.EncryptText("private"), null));
        if (tagCombinations)
        {
            updater.Update(ConnectWiseTagCombinationStore.SettingsKey, Combinations(("Support", 5), ("Project", 7)));
        }

        await updater.CommitAsync();
    }

    /// <summary>
    /// A Support row becomes a billable service-ticket charge with the note "Help desk". Any other
    /// tag becomes a project-ticket charge that is not billed and has no note. The main test shows
    /// these end up as "Help desk [CyveTor]" and " [CyveTor]".
    /// </summary>
    private static StoredTagCombinations Combinations(params (string Tag, int TicketId)[] tags) => new(tags.Select(t => new StoredTagCombination(t.Tag,
        JObject.FromObject(t.Tag == "Support"
            ? new ConnectWiseTagCombinationCustomData(t.TicketId, ChargeToTypeEnum.ServiceTicket, true, "Help desk")
            : new ConnectWiseTagCombinationCustomData(t.TicketId, ChargeToTypeEnum.ProjectTicket, false, null)))).ToArray());

    /// <summary>
    /// The user's bearer token is NAME-token. Passing null for the member writes no ConnectWise
    /// user setting, which leaves the user unmapped.
    /// </summary>
    private async Task<ServerUser> AddUserAsync(string name, string? connectWiseMember)
    {
        var user = await Resolve<IUserDatabase>().SaveAsync(new ServerUser
            { UserType = "CyveTor", UserKey = name, Username = name, Token = TripleDesCipher.EncryptText(name + "-token") });
        await using var db = await Resolve<IDbContextFactory<ServerDbContext>>().CreateDbContextAsync();
        if (connectWiseMember != null)
        {
            db.Settings.Add(new Setting { Scope = SettingsScopes.User(user.UserId), Key = ConnectWiseSettingsSnapshotExtensions.UserKey, Value = JsonConvert.SerializeObject(new ConnectWiseUser(connectWiseMember)) });
        }

        // TrackAsync finds this timeline with Single, so each user must be added once, and before
        // any tracking.
        db.Timelines.Add(new Timeline { Key = name, UserId = user.UserId, Type = "User", DisplayName = name, Version = "1" });
        await db.SaveChangesAsync();
        return user;
    }

    private async Task<TimelineActivity> TrackAsync(ServerUser user, string tag, DateOnly day, int hour, double hours)
    {
        await using var db = await Resolve<IDbContextFactory<ServerDbContext>>().CreateDbContextAsync();
        // The hour is local time on the given day, converted to UTC. Hour 0 on Today still belongs
        // to Today's local date.
        var start = TimeZoneInfo.ConvertTimeToUtc(day.ToDateTime(new TimeOnly(hour, 0)), TimeZoneInfo.Local);
        var activity = new TimelineActivity { TimelineId = db.Timelines.Single(t => t.UserId == user.UserId).Id, StartUtcTime = start, EndUtcTime = start.AddHours(hours), Group = tag };
        db.TimelineActivities.Add(activity);
        await db.SaveChangesAsync();
        return activity;
    }

    private Task SyncAsSystemAsync() => SyncAsync(OperatingUserContext.CreateSystem(UserContextSource.Scheduled));

    /// <summary>
    /// The sync runs inside a user-context scope: the system context for scheduled runs, or a
    /// request context for one user.
    /// </summary>
    private Task SyncAsync(OperatingUserContext context)
    {
        using var _ = Resolve<IUserContextScopeFactory>().Create(context);
        return Resolve<SyncService>().SyncActivitiesToConnectWise();
    }

    /// <summary>
    /// Reads up to 1000 entries from page 1. The store orders by id, so the tuple arrays compare in
    /// id order.
    /// </summary>
    private async Task<(int Id, string Member, int? Ticket, DateOnly Day, BillableOptionEnum? Billable, string Notes, double? Hours)[]> EntriesAsync()
        => (await new TimeEntriesApi(_cw).GetTimeEntriesAsync(null, 1, 1000))
            .Select(t => (t.Id, t.Member.Identifier, t.ChargeToId, DateOnly.FromDateTime(t.TimeStart), t.BillableOption, t.Notes, t.ActualHours)).ToArray();

    [Fact]
    public async Task Sync_CreatesPerUserTargetDay_ThenUpdatesAndDeletes_RecordsIdsAndReport()
    {
        await SetUpAsync();
        var u = await AddUserAsync("u", "cw-u");
        await TrackAsync(u, "Support", Yesterday, 9, 1);
        await TrackAsync(u, "Support", Yesterday, 13, 0.5);
        var project = await TrackAsync(u, "Project", Yesterday, 10, 2);
        var today = await TrackAsync(u, "Support", Today, 0, 1);
        await TrackAsync(u, "Unmapped", Yesterday, 15, 1);
        // 1: the user's own entry, left alone; 2: a marked entry from an earlier sync, not recorded here: taken over.
        var api = new TimeEntriesApi(_cw);
        await api.PostTimeEntryAsync(new TimeEntry { Member = new MemberReference { Identifier = "cw-u" }, TimeStart = Yesterday.ToDateTime(TimeOnly.MinValue), ActualHours = 4, Notes = "own" });
        await api.PostTimeEntryAsync(LocalEntry(5, ChargeToTypeEnum.ServiceTicket, Yesterday, BillableOptionEnum.Billable, "Help desk [CyveTor]", 3));

        // Yesterday's two Support periods add to 1.5 hours and are expected on entry 2, which had
        // 3 hours, rather than on a new entry. The 2-hour Project period becomes entry 3, and
        // Today's hour becomes entry 4. Entry 1 has no marker and keeps its 4 hours.
        await SyncAsSystemAsync();

        Assert.Equal(
        [
            (1, "cw-u", null, Yesterday, null, "own", 4),
            (2, "cw-u", 5, Yesterday, BillableOptionEnum.Billable, "Help desk [CyveTor]", 1.5),
            (3, "cw-u", 7, Yesterday, BillableOptionEnum.DoNotBill, " [CyveTor]", 2),
            (4, "cw-u", 5, Today, BillableOptionEnum.Billable, "Help desk [CyveTor]", 1),
        ], await EntriesAsync());
        var report = Resolve<GlobalAppSettings>().GetSnapshotForGlobalScope().Get<SyncReport>(SyncReportService.SettingsKey);
        // Unmapped has no combination, so it is reported missing. The three updates match entries
        // 2, 3 and 4.
        Assert.Equal(("Unmapped", 3), (Assert.Single(report.Missing).Tag, report.Updates.Length));
        // Entry 1 was never touched, so it is never recorded as synced.
        Assert.Equal([2, 3, 4], (await Resolve<ConnectWiseSyncedTimeEntriesProvider>().GetSyncedTimeEntryIdsAsync(Yesterday, Today, default)).Order());

        await using (var db = await Resolve<IDbContextFactory<ServerDbContext>>().CreateDbContextAsync())
        {
            // With the Project activity gone and Today's activity lengthened to 2.25 hours, the
            // next sync is expected to delete entry 3 and set entry 4 to 2.25.
            await db.TimelineActivities.Where(a => a.Id == project.Id).ExecuteDeleteAsync();
            await db.TimelineActivities.Where(a => a.Id == today.Id).ExecuteUpdateAsync(a => a.SetProperty(x => x.EndUtcTime, today.StartUtcTime.AddHours(2.25)));
        }

        await SyncAsSystemAsync();

        Assert.Equal([(1, 4.0), (2, 1.5), (4, 2.25)], (await EntriesAsync()).Select(e => (e.Id, e.Hours!.Value)));
        // Entry 3 leaves the recorded ids along with its deletion.
        Assert.Equal([2, 4], (await Resolve<ConnectWiseSyncedTimeEntriesProvider>().GetSyncedTimeEntryIdsAsync(Yesterday, Today, default)).Order());
    }

    /// <summary>
    /// The entry starts at UTC midnight of the given day, for member cw-u.
    /// </summary>
    private static TimeEntry LocalEntry(int ticket, ChargeToTypeEnum type, DateOnly day, BillableOptionEnum billable, string notes, double hours) => new()
    {
        Member = new MemberReference { Identifier = "cw-u" }, ChargeToId = ticket, ChargeToType = type,
        TimeStart = day.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc), ActualHours = hours, BillableOption = billable, Notes = notes
    };

    /// <summary>
    /// The two cases are sync switched off with a mapped user, and sync on with no member mapping.
    /// </summary>
    [Theory]
    [InlineData(false, "cw-u")]
    [InlineData(true, null)]
    public async Task Sync_Off_OrNoMappedUser_DoesNothing(bool syncToConnectWise, string? member)
    {
        await SetUpAsync(syncToConnectWise);
        await TrackAsync(await AddUserAsync("u", member), "Support", Yesterday, 9, 1);

        await SyncAsSystemAsync();

        Assert.Empty(await EntriesAsync());
        // A null here means no report was written at all, not just an empty one.
        Assert.Null(Resolve<GlobalAppSettings>().GetSnapshotForGlobalScope().GetJson(SyncReportService.SettingsKey));
    }

    [Fact]
    public async Task SyncEndpoint_SyncsTheSignedInUserAlone()
    {
        await SetUpAsync();
        await TrackAsync(await AddUserAsync("u", "cw-u"), "Support", Yesterday, 9, 1);
        await TrackAsync(await AddUserAsync("v", "cw-v"), "Support", Yesterday, 9, 1);

        // Only u's token is sent, with no request body.
        var response = await _factory.CreateClient("u-token").PostAsync("ui-api/connectwise/sync", null);

        response.EnsureSuccessStatusCode();
        // v tracked the same hour but is expected to get no entry.
        Assert.Equal(["cw-u"], (await EntriesAsync()).Select(e => e.Member));
    }

    [Fact]
    public async Task SecondCallerForTheSameUser_WhileOneRuns_ReturnsWithoutSyncing()
    {
        await SetUpAsync();
        var u = await AddUserAsync("u", "cw-u");
        await TrackAsync(u, "Support", Yesterday, 9, 1);
        // Both calls below run under this same request context for u.
        var context = new OperatingUserContext(u, false, UserContextSource.Request);

        // Holding the settings scope stops the first run at its report, after its entries are made.
        var updater = await Resolve<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
        var first = SyncAsync(context);
        // Polls every 10 ms, up to 3000 times (about 30 seconds), until the first run's entry
        // shows up.
        for (var i = 0; i < 3000 && (await EntriesAsync()).Length == 0; i++)
        {
            await Task.Delay(10);
        }

        // The second call starts while the first one is still held.
        var second = SyncAsync(context);
        // Deleting the first run's entry before the release means any entry found at the end came
        // from a later sync.
        await new TimeEntriesApi(_cw).DeleteTimeEntryAsync(Assert.Single(await EntriesAsync()).Id);
        // Releasing the updater lets the first run go on to its report.
        updater.Dispose();
        await Task.WhenAll(first, second);

        // No entry at the end means the second call did not sync.
        Assert.Empty(await EntriesAsync());
    }

    [Fact]
    public async Task TagCombinationsCache_ReadsOnce_ThenFromMemory_PerUserUnderMultitenancy()
    {
        // Set before the settings and cache below are resolved.
        _factory.Settings["Multitenancy:Enabled"] = "true";
        var settings = Resolve<GlobalAppSettings>();
        var cache = Resolve<TagCombinationsCache>();

        async Task<string> StoreAndReadAsync(ServerUser user, string tag)
        {
            // The user scope makes GetUpdaterAsync and the cache act for this user.
            using var _ = Resolve<IUserContextScopeFactory>().Create(new OperatingUserContext(user, false, UserContextSource.Request));
            using (var updater = await settings.GetUpdaterAsync())
            {
                updater.Update(ConnectWiseTagCombinationStore.SettingsKey, Combinations((tag, 1)));
                await updater.CommitAsync();
            }

            return (await cache.GetAsync())!.TagCombinations.Single().Tag;
        }

        var u = await AddUserAsync("u", null);
        Assert.Equal("u-first", await StoreAndReadAsync(u, "u-first"));
        // The stored value has changed, yet the first one comes back: the cache read once and kept
        // it.
        Assert.Equal("u-first", await StoreAndReadAsync(u, "u-changed"));
        // Another user is expected to get their own stored value, not u's.
        Assert.Equal("v-first", await StoreAndReadAsync(await AddUserAsync("v", null), "v-first"));
    }
}
