/*
 * The user database on the server's SQLite database.
 */
using Microsoft.EntityFrameworkCore;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public class UserDatabase(IDbContextFactory<ServerDbContext> dbContextFactory, TimeProvider timeProvider) : IUserDatabase
{
    public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken = default)
    {
        await using var db = await dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var users = db.Users.AsNoTracking();
        if (!query.IncludeArchived) users = users.Where(u => !u.Archived);
        if (!query.IncludeMarkedAsDeleted) users = users.Where(u => !u.Deleted);
        if (query.UserType != null) users = users.Where(u => u.UserType == query.UserType && u.UserKey == query.UserKey);
        if (query.UserIds != null) users = users.Where(u => query.UserIds.Contains(u.Id));
        return await users.OrderBy(u => u.Id).ToArrayAsync(cancellationToken).ConfigureAwait(false);
    }

    public Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken = default)
        => GetAsync(UserDatabaseQuery.All, cancellationToken);

    public async Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken = default)
    {
        await using var db = await dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var saved = user with { UpdatedUtcTime = timeProvider.GetUtcDateTimeNow() };
        if (saved.Id == 0)
        {
            db.Users.Add(saved);
        }
        else
        {
            db.Users.Update(saved);
        }

        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return saved;
    }
}
