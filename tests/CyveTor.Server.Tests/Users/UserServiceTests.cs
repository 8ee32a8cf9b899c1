/*
 * Exercises the user service against a shared test server. The tests cover creation, lookup by
 * external source, locking, password resets, email and team changes, deletion with cleanup of
 * related rows, renaming of clashing usernames, and the operations one user may run on another.
 * Each test opens an Autofac lifetime scope from the fixture's container, resolves services from
 * it and disposes it afterwards. Accounts persist across tests in the class fixture, so every test
 * makes its own uniquely named users. Results are read back through LoadAsync, which also returns
 * soft-deleted users.
 */
using System.Net;
using Autofac;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Entities;
using Oblatix.CyveTor.Shared.Licences;
using Oblatix.CyveTor.Shared.ServerUsers;
using Oblatix.CyveTor.Shared.SiteSettings;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Op = Oblatix.CyveTor.Shared.Users.ServerUserOperation;
using Timeline = Oblatix.CyveTor.Shared.Entities.Timeline;

namespace CyveTor.Server.Tests.Users;

// The owner, made at start, fills the one active user of a server without a licence, so later accounts land archived.
public class UserServiceTests(ServerFactory server) : IClassFixture<ServerFactory>, IDisposable
{
    /// <summary>
    /// Child scope of the shared container; services resolved here are released when Dispose runs
    /// after each test.
    /// </summary>
    private readonly ILifetimeScope _scope = server.Container.BeginLifetimeScope();
    private IUserService Users => _scope.Resolve<IUserService>();
    private IUserDatabase Database => _scope.Resolve<IUserDatabase>();

    public void Dispose() => _scope.Dispose();

    /// <summary>
    /// Each account made here starts with the lock secret first-secret and an email built from its
    /// name.
    /// </summary>
    private Task<ServerUser> CreateAsync(string name)
        => Users.CreateUserAsync(new CyveTorUser(name, lockSecret: "first-secret") { Email = name + "@example.com" }, default);

    private async Task<ServerUser> LoadAsync(int id)
        => (await Database.GetAsync(UserDatabaseQuery.All.WithUserIds(id) with { IncludeMarkedAsDeleted = true })).Single();

    private PasswordVerificationResult Verify(ServerUser user, string password)
        => _scope.Resolve<PasswordHasher>().VerifyHashedPassword(user.Password!, password);

    private ServerDbContext NewDbContext() => _scope.Resolve<IDbContextFactory<ServerDbContext>>().CreateDbContext();

    /// <summary>
    /// Minimal external source: identity comes from the record fields, and details always give the
    /// same display name and email.
    /// </summary>
    private record Source(string UserType, string UserKey, string? Username) : IUserSource
    {
        public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
            => Task.FromResult<UserDetails?>(new UserDetails("Dee", "dee@example.com"));
    }

    [Fact]
    public async Task CreateUser()
    {
        var created = await CreateAsync("Second");

        // The user key is the name lowercased; the account is archived because no active slot is
        // left.
        Assert.Equal(("CyveTor", "second", true), (created.UserType, created.UserKey, created.Archived));
        // The lock secret serves as the first password; SuccessRehashNeeded means it verifies, but
        // the hash should be renewed.
        Assert.Equal(PasswordVerificationResult.SuccessRehashNeeded, Verify(created, "first-secret"));
        await Users.SaveAsync(created with { DisplayName = "Second user" });
        Assert.Equal("Second user", (await LoadAsync(created.Id)).DisplayName);
        // An empty lock secret and an email without a valid form are both rejected with
        // ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => Users.CreateUserAsync(new CyveTorUser("x", lockSecret: "") { Email = "x@example.com" }, default));
        await Assert.ThrowsAsync<ArgumentException>(() => Users.CreateUserAsync(new CyveTorUser("y", lockSecret: "s") { Email = "not-an-email" }, default));
    }

    [Fact]
    public async Task GetOrCreateUser()
    {
        var made = await Users.GetOrCreateUserAsync(new Source("Windows", "S-1-5-21-7", "dee"));
        // Same type and key under another username finds the existing account and updates its
        // username instead of creating a second one.
        var found = await Users.GetOrCreateUsersAsync([new Source("Windows", "S-1-5-21-7", "dee2")]);

        // The display name comes from the source's details, and the new account is archived.
        Assert.Equal((false, true, "Dee"), (made.Existed, made.ServerUser.Archived, made.ServerUser.DisplayName));
        Assert.Equal((made.ServerUser.Id, "dee2"), (found.Single().Id, found[0].Username));
        // Lookup by type and key works even with a null username.
        Assert.Equal("dee2", (await Users.GetAsync(new Source("Windows", "S-1-5-21-7", null), default))!.Username);
        // A local account that does not exist is not created on demand.
        await Assert.ThrowsAsync<UserNotFoundException>(() => Users.GetOrCreateUserAsync(new CyveTorUser("nobody")));
    }

    [Fact]
    public async Task LockAndUnlock()
    {
        await CreateAsync("locky");
        var locked = await Users.LockUserAsync(new CyveTorUser("locky", lockSecret: "L1"), default);

        // The lock secret is stored encrypted; decrypting gives back the value passed in.
        Assert.Equal("L1", TripleDesCipher.DecryptText(locked.LockSecret!));
        // A locked account cannot start a password reset; the call returns null.
        Assert.Null(await Users.ForgetPasswordAsync(new CyveTorUser("locky", passwordResetSecret: "r") { PasswordResetDate = DateTime.UtcNow }, default));
        // Unlocking needs the matching lock secret; a wrong one returns null and changes nothing.
        Assert.Null(await Users.UnlockUserAsync(new CyveTorUser("locky", null, "pw", "tok", "cookie", "wrong"), default));
        var unlocked = await Users.UnlockUserAsync(new CyveTorUser("locky", null, "pw", "tok", "cookie", "L1"), default);
        // A successful unlock clears the lock secret, stores the new token encrypted and sets the
        // new password.
        Assert.Equal((null, "tok"), (unlocked!.LockSecret, TripleDesCipher.DecryptText(unlocked.Token!)));
        Assert.Equal(PasswordVerificationResult.Success, Verify(unlocked, "pw"));
    }

    [Fact]
    public async Task ForgetAndResetPassword()
    {
        await CreateAsync("forgetful");
        await CreateAsync("fresh");
        // Opens a reset with a secret derived from the name and a chosen request time, so tests
        // can age the reset.
        Task<ServerUser?> ForgetAsync(string name, DateTime date)
            => Users.ForgetPasswordAsync(new CyveTorUser(name, passwordResetSecret: "reset-" + name) { PasswordResetDate = date }, default);

        await ForgetAsync("forgetful", DateTime.UtcNow);
        // A wrong reset secret returns null and leaves the reset open for the correct one.
        Assert.Null(await Users.ResetPasswordAsync(new CyveTorUser("forgetful", null, "new", "tok", "cookie", passwordResetSecret: "wrong"), default));
        var reset = await Users.ResetPasswordAsync(new CyveTorUser("forgetful", null, "new", "tok", "cookie", passwordResetSecret: "reset-forgetful"), default);
        Assert.Null(reset!.PasswordResetSecret);
        Assert.Equal(PasswordVerificationResult.Success, Verify(reset, "new"));

        // Requests 25 and 23 hours old fall on either side of the cleanup's expiry cutoff, so only
        // the older one is cleared.
        var expired = await ForgetAsync("forgetful", DateTime.UtcNow.AddHours(-25));
        var open = await ForgetAsync("fresh", DateTime.UtcNow.AddHours(-23));
        await Users.RemoveAllExpiredPasswordResetsAsync(default);
        Assert.Null((await LoadAsync(expired!.Id)).PasswordResetSecret);
        Assert.NotNull((await LoadAsync(open!.Id)).PasswordResetSecret);

        // The hard reset needs no reset secret; it sets the password on fresh and clears the reset
        // still open there.
        var hard = await Users.ResetPasswordHardAsync(new CyveTorUser("fresh", password: "hard", token: "t2", cookieSecret: "c2"), default);
        Assert.Equal((null, PasswordVerificationResult.Success), (hard.PasswordResetSecret, Verify(hard, "hard")));
    }

    [Fact]
    public async Task ChangeEmailPrimaryTeamAndMailError()
    {
        var user = await CreateAsync("mover");
        // Accounts of other user types are written straight to the database, bypassing the
        // service.
        var windows = await Database.SaveAsync(ServerUser.CreateNew("Windows", "S-1-5-21-9", "win", "Win"));
        var multi = await Database.SaveAsync(ServerUser.CreateNew("MultiMethod", "m-1", "multi", null) with { EmailSource = "google" });

        // For a local account the email also becomes the username, and its lowercase form the user
        // key, while username and email keep the capitals.
        await Users.ChangeUserEmailAsync(user.Id, "Moved@Example.com", default);
        await Users.ChangeUserEmailAsync(windows.Id, "win@example.com", default);
        var moved = await LoadAsync(user.Id);
        Assert.Equal(("Moved@Example.com", "moved@example.com", "Moved@Example.com"), (moved.Username, moved.UserKey, moved.Email));
        Assert.Equal("win@example.com", (await LoadAsync(windows.Id)).Email);
        // A multi-method account whose email comes from an external source refuses the change.
        await Assert.ThrowsAsync<ArgumentValidationException>(() => Users.ChangeUserEmailAsync(multi.Id, "m@example.com", default));
        await Assert.ThrowsAsync<NotFoundException>(() => Users.ChangeUserEmailAsync(999999, "a@example.com", default));

        Assert.Equal(5, (await Users.SetPrimaryTeamAsync(user.Id, 5, default)).PrimaryTeamId);
        // A mail error cannot be set while the account is unlocked; the lock below has to use the
        // new lowercase key.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Users.SetMailErrorAsync(user.Id, "bounced", default));
        await Users.LockUserAsync(new CyveTorUser("moved@example.com", lockSecret: "L"), default);
        await Users.SetMailErrorAsync(user.Id, "bounced", default);
        Assert.Equal("bounced", (await LoadAsync(user.Id)).MailError);
    }

    [Fact]
    public async Task SignInWithTheNewEmailAfterAnEmailChange()
    {
        // A separate server, so changing the owner's email leaves the shared fixture untouched.
        using var fresh = new ServerFactory();
        var owner = Assert.Single(await fresh.Container.Resolve<IUserDatabase>().GetAllUsersAsync());
        // Token issued before the change, used at the end to show it stops working.
        var oldToken = TripleDesCipher.DecryptText(owner.Token!);

        await fresh.Container.Resolve<IUserService>().ChangeUserEmailAsync(owner.Id, "Owner.New@example.com", default);
        // Password grant with the new email in lowercase, although it was stored with capitals.
        var response = await fresh.CreateClient().PostAsync("/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "password", ["username"] = "owner.new@example.com", ["password"] = "owner-password",
        }));
        var token = (string?)JObject.Parse(await response.Content.ReadAsStringAsync())["token"];

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await fresh.CreateClient(token).GetAsync("/ui-api/mytimelines")).StatusCode);
        // The old token is refused once the email has changed.
        Assert.Equal(HttpStatusCode.Unauthorized, (await fresh.CreateClient(oldToken).GetAsync("/ui-api/mytimelines")).StatusCode);
    }

    [Fact]
    public async Task DeleteUserAndReferences()
    {
        var user = await CreateAsync("leaver");
        var other = await CreateAsync("stayer");
        // References to both users are added directly through a fresh context.
        using (var db = NewDbContext())
        {
            db.UserTeam.Add(new UserTeam { UserId = user.Id, TeamId = 1 });
            db.UserTag.Add(new UserTag { UserId = user.Id });
            db.CustomWorkTimeSettings.Add(new CustomWorkTimeSetting { UserId = user.Id, FixedLargeContext = new FixedLargeContext() });
            db.Timelines.Add(new Timeline { Key = "leaver-timeline", UserId = user.Id, Type = "User" });
            db.Timelines.Add(new Timeline { Key = other.Id.ToString(), UserId = other.Id, Type = "User" });
            await db.SaveChangesAsync();
        }

        await Users.DeleteAsync(user.Id);
        Assert.True((await LoadAsync(user.Id)).Deleted);
        using (var db = NewDbContext())
        {
            // Deletion keeps the user row, only marked, but removes its team, tag and timeline
            // rows.
            Assert.False(db.UserTeam.Any(x => x.UserId == user.Id) || db.UserTag.Any(x => x.UserId == user.Id) || db.Timelines.Any(x => x.UserId == user.Id));
            // The custom work time setting stays but loses its FixedLargeContext, and that entity
            // itself is deleted.
            Assert.Null(db.CustomWorkTimeSettings.Single(x => x.UserId == user.Id).FixedLargeContext);
            Assert.False(db.FixedLargeContexts.Any());
            // A tag added after deletion acts as a leftover reference for the cleanup pass below.
            db.UserTag.Add(new UserTag { UserId = user.Id });
            await db.SaveChangesAsync();
        }

        await Users.RemoveAllDeletedUserReferencesAsync(default);
        Assert.False(NewDbContext().UserTag.Any(x => x.UserId == user.Id));

        await Users.DeleteTimelinesAsync(other.Id);
        // Timelines are removed for other even though that account itself is not deleted.
        Assert.DoesNotContain(await _scope.Resolve<ITimelineService>().GetTimelinesAsync(default), t => t.OwnerId == other.Id);

        var settings = _scope.Resolve<GlobalAppSettings>();
        // Global settings change only through an updater and take effect after CommitAsync.
        using (var updater = await settings.GetUpdaterForGlobalScopeAsync())
        {
            updater.SetWorkTimeCustomWorkTime([new CustomWorkTime(new UserKey(other.Id)), new CustomWorkTime(new UserKey(user.Id))]);
            await updater.CommitAsync();
        }

        await Users.DeleteUserCustomWorkTimes(other.Id);
        // Only the entry keyed by the given user is removed; the deleted user's entry stays.
        Assert.Equal(user.Id, Assert.Single(settings.GetSnapshotForGlobalScope().GetWorkTimeCustomWorkTime()).UserKey.Value);
    }

    [Fact]
    public async Task RenameDuplicateUsernames()
    {
        // The names differ only in case; the second account saved gets the _old suffix.
        var first = await Database.SaveAsync(ServerUser.CreateNew("Windows", "S-dup-1", "Dupe", null));
        var second = await Database.SaveAsync(ServerUser.CreateNew("Windows", "S-dup-2", "dupe", null));
        await Users.RenameDuplicateUsernames(default);
        Assert.Equal(("Dupe", "dupe_old"), ((await LoadAsync(first.Id)).Username, (await LoadAsync(second.Id)).Username));

        // The directory's form renames every clash, of any user type, in one transaction.
        var third = await Database.SaveAsync(ServerUser.CreateNew("CyveTor", "twin-a", "Twin", null));
        var fourth = await Database.SaveAsync(ServerUser.CreateNew("CyveTor", "twin-b", "twin", null));
        var fifth = await Database.SaveAsync(ServerUser.CreateNew("CyveTor", "twin-c", "TWIN", null));
        // Every clash after the first is numbered in turn while keeping its own casing, giving
        // Twin, twin-1 and TWIN-2.
        await Users.RenameDuplicateUsernamesAsync(default);
        Assert.Equal(("Twin", "twin-1", "TWIN-2"), ((await LoadAsync(third.Id)).Username, (await LoadAsync(fourth.Id)).Username, (await LoadAsync(fifth.Id)).Username));
    }

    [Fact]
    public async Task AllowedOperationsAndLicenceLimit()
    {
        var owner = (await Database.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("CyveTor", "owner"))).Single();
        var other = await CreateAsync("managed");

        var operations = await Users.GetAllowedOperationsAsync([owner, other], owner.Id);
        // The owner may change its own email and password but may not lock or delete itself.
        Assert.Equal([Op.ChangeEmail, Op.ResetPassword], operations[owner.Id].Order());
        // No Activate for the archived account: the licence has no room for another active user.
        Assert.Equal([Op.ChangeEmail, Op.ResetPassword, Op.Lock, Op.Delete], operations[other.Id].Order());
        // The single-user overload must agree with the batch result.
        Assert.Equal(operations[other.Id].Order(), (await Users.GetAllowedOperationsAsync(other, owner.Id)).Order());
        Assert.True(await Users.CheckOperationAsync(owner.Id, other, Op.Delete, default));
        // Deleting oneself is refused.
        Assert.False(await Users.CheckAllowedOperationsAsync(owner, owner.Id, Op.Delete));

        // The owner already fills the licence, so the active count is not below the limit.
        Assert.False(await Users.IsUserCountBelowLicenseLimitAsync());
        await Users.DeactivateAsync(other, default);
        // Deactivating the archived account leaves it marked with the active-user limit error.
        Assert.Equal(LicenceError.LimitOfActiveUsersWasReached, (await LoadAsync(other.Id)).LicenceError);
    }
}
