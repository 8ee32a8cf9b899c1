/*
 * Makes the cached document databases of the stores, on the server database.
 */
using Microsoft.EntityFrameworkCore;
using Oblatix.CyveTor.Server.Data;

namespace Oblatix.CyveTor.Shared.DocumentDb;

public class DocumentDatabaseWithCachingFactory(IDbContextFactory<ServerDbContext> dbContextFactory, TimeProvider timeProvider)
{
    public DocumentDatabaseWithCaching<TModel, TId, TDto> Create<TModel, TId, TDto>(
        DocumentDatabaseWithCachingConfiguration<TModel, TId, TDto> configuration)
        where TId : notnull
        => new(dbContextFactory, timeProvider, configuration);
}
