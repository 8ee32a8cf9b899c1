/*
 * A connection of the user database that its reads and writes go through while it is open, so
 * that a transaction begun on it holds them all.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace Oblatix.CyveTor.Shared.Users;

public sealed class UserDatabaseConnection(DbContext dbContext, Action closed) : IDisposable
{
    /// <summary>
    /// Begins a transaction that takes the database's write lock at once (SQLite BEGIN IMMEDIATE).
    /// </summary>
    public Task<IDbContextTransaction> BeginImmediateTransactionAsync(CancellationToken cancellationToken)
        => dbContext.Database.BeginTransactionAsync(cancellationToken);

    public void Dispose()
    {
        closed();
        dbContext.Dispose();
    }
}
