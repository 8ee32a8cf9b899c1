/*
 * The documents of one type in the server database's Documents table, kept in memory after a read
 * for the configured cache time (then read again). Writes go to the database at once and into the
 * memory copy, one at a time. A create whose id is empty or 0 gets the next free number of its
 * type. An update or delete of a document that is gone, or whose timestamp is no longer the stored
 * one, throws DBConcurrencyException. Callers get models (TModel); the store keeps TDto.
 */
using System.Data;
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Entities;

namespace Oblatix.CyveTor.Shared.DocumentDb;

/// <summary>
/// Keeps one dictionary of every document of its type, keyed by TId, and serves all reads from it
/// until it is older than CacheTime. Each public method first takes the AsyncLock and then calls
/// ReadAsync, so refreshes and writes on one instance run one at a time. Writes open their own
/// DbContext, check the stored timestamp through FindCurrentAsync for updates and deletes, and save
/// through WriteAsync. WriteAsync stores the document and then puts the stored copy back into the
/// dictionary, so later reads see it without going to the database.
/// </summary>
public class DocumentDatabaseWithCaching<TModel, TId, TDto>
    where TId : notnull
{
    private readonly IDbContextFactory<ServerDbContext> _dbContextFactory;
    private readonly TimeProvider _timeProvider;
    private readonly DocumentDatabaseWithCachingConfiguration<TModel, TId, TDto> _configuration;
    private readonly AsyncLock _lock = new();
    /// <summary>
    /// Null until the first ReadAsync; after that it is replaced only when it has expired.
    /// </summary>
    private Dictionary<TId, TDto>? _cache;
    /// <summary>
    /// Set after the database read finishes, so the cache lifetime counts from the end of the load.
    /// </summary>
    private DateTimeOffset _cacheReadTime;

    public DocumentDatabaseWithCaching(
        IDbContextFactory<ServerDbContext> dbContextFactory,
        TimeProvider timeProvider,
        DocumentDatabaseWithCachingConfiguration<TModel, TId, TDto> configuration)
    {
        _dbContextFactory = dbContextFactory;
        _timeProvider = timeProvider;
        _configuration = configuration;
    }

    private DocumentConfiguration<TDto> Documents => _configuration.DocumentConfiguration;

    public async Task<TModel[]> GetAllAsync(CancellationToken cancellationToken = default)
    {
        // The lock covers the refresh as well, so callers that arrive together cause one database
        // read, not several.
        using var _ = await _lock.LockAsync(cancellationToken).ConfigureAwait(false);
        var cache = await ReadAsync(cancellationToken).ConfigureAwait(false);
        return cache.Values.Select(_configuration.CastToModel).ToArray();
    }

    public async Task<TModel?> GetSingleAsync(TId id, CancellationToken cancellationToken = default)
    {
        using var _ = await _lock.LockAsync(cancellationToken).ConfigureAwait(false);
        var cache = await ReadAsync(cancellationToken).ConfigureAwait(false);
        // An id that is not cached gives default, which is null for a reference model.
        return cache.TryGetValue(id, out var dto) ? _configuration.CastToModel(dto) : default;
    }

    public async Task<TModel> CreateAsync(TModel model, CancellationToken cancellationToken = default)
    {
        using var _ = await _lock.LockAsync(cancellationToken).ConfigureAwait(false);
        var cache = await ReadAsync(cancellationToken).ConfigureAwait(false);
        var dto = _configuration.CastToDto(model);
        var id = Documents.GetId(dto);
        await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        // The number is taken from the database, not from the cache. For example, stored ids "3",
        // "7" and "x" parse to 3, 7 and 0, so the new id is "8". With no rows, DefaultIfEmpty
        // gives 0, so the new id is "1".
        if (id is "" or "0")
        {
            var ids = await db.Documents.Where(d => d.DocumentType == Documents.DocumentType).Select(d => d.Id)
                .ToArrayAsync(cancellationToken).ConfigureAwait(false);
            id = (ids.Select(i => long.TryParse(i, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0).DefaultIfEmpty().Max() + 1)
                .ToString(CultureInfo.InvariantCulture);
        }

        var document = new Document { DocumentType = Documents.DocumentType };
        // Adding the entity here makes the SaveChangesAsync inside WriteAsync an insert.
        db.Documents.Add(document);
        return _configuration.CastToModel(await WriteAsync(db, document, dto, id, cache, cancellationToken).ConfigureAwait(false));
    }

    public async Task<TModel> UpdateAsync(TModel model, CancellationToken cancellationToken = default)
    {
        using var _ = await _lock.LockAsync(cancellationToken).ConfigureAwait(false);
        var cache = await ReadAsync(cancellationToken).ConfigureAwait(false);
        var dto = _configuration.CastToDto(model);
        await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        // A missing document or a stale timestamp throws here, before anything is written or
        // cached.
        var document = await FindCurrentAsync(db, dto, cancellationToken).ConfigureAwait(false);
        return _configuration.CastToModel(await WriteAsync(db, document, dto, document.Id, cache, cancellationToken).ConfigureAwait(false));
    }

    public async Task DeleteAsync(TModel model, CancellationToken cancellationToken = default)
    {
        using var _ = await _lock.LockAsync(cancellationToken).ConfigureAwait(false);
        var cache = await ReadAsync(cancellationToken).ConfigureAwait(false);
        var dto = _configuration.CastToDto(model);
        await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        db.Documents.Remove(await FindCurrentAsync(db, dto, cancellationToken).ConfigureAwait(false));
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // The cache entry is removed only after the save succeeds.
        cache.Remove(_configuration.GetDtoId(dto));
    }

    private async Task<Document> FindCurrentAsync(ServerDbContext db, TDto dto, CancellationToken cancellationToken)
    {
        var id = _configuration.ConvertIdToDto(_configuration.GetDtoId(dto));
        // The key values are given as type, then id, which must match the order of the key defined
        // for Document.
        var document = await db.Documents.FindAsync([Documents.DocumentType, id], cancellationToken).ConfigureAwait(false);
        // RandomSequence is a record, so this compares both Count and Random. A null stored
        // timestamp parses to (0, "").
        if (document == null || RandomSequence.Parse(document.Timestamp) != _configuration.GetDtoTimestamp(dto))
        {
            throw new DBConcurrencyException($"Document {Documents.DocumentType} {id} was changed or deleted");
        }

        return document;
    }

    private async Task<TDto> WriteAsync(ServerDbContext db, Document document, TDto dto, string id, Dictionary<TId, TDto> cache, CancellationToken cancellationToken)
    {
        // The stored id comes from the metadata that CreateMetadataForWrite returns, not from the
        // id argument.
        var metadata = Documents.CreateMetadataForWrite(dto, id);
        document.Id = metadata.Id;
        document.Owner = metadata.Owner;
        document.Timestamp = metadata.Timestamp;
        document.UpdatedUtcTime = metadata.UpdatedUtcTime;
        document.Json = Documents.Serialize(dto);
        // The save comes before the cache update, so a failed save leaves the cache as it was.
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        // The stored document is deserialized again, so the returned DTO and the cached one carry
        // the metadata that was just written.
        var stored = Read(document);
        cache[_configuration.GetDtoId(stored)] = stored;
        return stored;
    }

    private async Task<Dictionary<TId, TDto>> ReadAsync(CancellationToken cancellationToken)
    {
        // For example, with CacheTime of 5 minutes and a read at 10:00, a call at 10:04 uses the
        // cache and a call at 10:05 reads again. A CacheTime of zero reads the database on every
        // call.
        if (_cache != null && _timeProvider.GetUtcNow() - _cacheReadTime < _configuration.CacheTime)
        {
            return _cache;
        }

        await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        // The rows are only deserialized and never saved through this context, so tracking is
        // turned off.
        var documents = await db.Documents.AsNoTracking().Where(d => d.DocumentType == Documents.DocumentType)
            .ToArrayAsync(cancellationToken).ConfigureAwait(false);
        // If GetId maps two stored ids to the same TId, ToDictionary throws ArgumentException and
        // the old cache stays in place.
        _cache = documents.ToDictionary(d => _configuration.GetId(d.Id), Read);
        _cacheReadTime = _timeProvider.GetUtcNow();
        return _cache;
    }

    private TDto Read(Document document)
        => Documents.Deserialize(document.Json, new DocumentMetadata(document.Id, document.Owner, document.Timestamp, document.UpdatedUtcTime));
}
