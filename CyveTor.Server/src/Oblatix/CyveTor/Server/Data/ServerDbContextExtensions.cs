/*
 * Gives a table of the server's database as a query.
 */
using Microsoft.EntityFrameworkCore;

namespace Oblatix.CyveTor.Server.Data;

public static class ServerDbContextExtensions
{
    public static Task<IQueryable<T>> GetQueryableAsync<T>(this ServerDbContext dbContext, CancellationToken cancellationToken) where T : class
        => Task.FromResult<IQueryable<T>>(dbContext.Set<T>());
}
