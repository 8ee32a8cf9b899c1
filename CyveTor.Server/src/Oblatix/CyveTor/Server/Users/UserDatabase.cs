/*
 * The user database on the server's SQLite database. Reads and writes use a context of their own,
 * or the one of the connection that OpenConnection opened in the same flow.
 */
using Microsoft.EntityFrameworkCore;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public class UserDatabase(IDbContextFactory<ServerDbContext> dbContextFactory, TimeProvider timeProvider) : IUserDatabase
{
    /// <summary>
    /// Holds the context that OpenConnection opened for the current asynchronous flow. It is per
    /// instance, so only this instance's reads and writes share it.
    /// </summary>
    private readonly AsyncLocal<ServerDbContext?> _connection = new();

    public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken = default)
    {
        var connection = _connection.Value;
        // When a shared context exists, owned is null and await using skips disposal, so the
        // shared context stays open for later calls.
        await using var owned = connection == null ? await dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false) : null;
        var db = connection ?? owned!;
        var users = db.Users.AsNoTracking();
        if (!query.IncludeArchived) users = users.Where(u => !u.Archived);
        if (!query.IncludeMarkedAsDeleted) users = users.Where(u => !u.Deleted);
        // The type and the key are always matched together.
        if (query.UserType != null) users = users.Where(u => u.UserType == query.UserType && u.UserKey == query.UserKey);
        if (query.UserIds != null) users = users.Where(u => query.UserIds.Contains(u.Id));
        return await users.OrderBy(u => u.Id).ToArrayAsync(cancellationToken).ConfigureAwait(false);
    }

    public Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken = default)
        => GetAsync(UserDatabaseQuery.All, cancellationToken);

    public async Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken = default)
    {
        var connection = _connection.Value;
        await using var owned = connection == null ? await dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false) : null;
        var db = connection ?? owned!;
        // The with expression copies the record with a fresh update stamp, so the caller's
        // instance keeps its old time.
        var saved = user with { UpdatedUtcTime = timeProvider.GetUtcDateTimeNow() };
        // An Id of 0 marks a row that is not yet stored, so it is inserted; any other Id is
        // updated by key.
        if (saved.Id == 0)
        {
            db.Users.Add(saved);
        }
        else
        {
            db.Users.Update(saved);
        }

        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Clearing the tracker means a later SaveAsync of another copy with the same Id, on a
        // shared context, does not clash with an instance that is still tracked.
        db.ChangeTracker.Clear();
        return saved;
    }

    /// <summary>
    /// This method is synchronous, so the AsyncLocal value set here stays visible in the caller's
    /// flow; an async method would restore the caller's value on return. The callback handed to the
    /// connection clears the value again.
    /// </summary>
    public UserDatabaseConnection OpenConnection()
    {
        var db = dbContextFactory.CreateDbContext();
        _connection.Value = db;
        return new UserDatabaseConnection(db, () => _connection.Value = null);
    }
}
