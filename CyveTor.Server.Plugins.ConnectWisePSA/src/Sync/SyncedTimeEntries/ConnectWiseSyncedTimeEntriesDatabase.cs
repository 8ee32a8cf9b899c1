/*
 * Stores each user's per-day synced time entry records in a cached document database, scoped by an
 * owner id taken from the current tenant's user. Configure must run before any other method,
 * because it builds the underlying database. Reads load all documents and keep those owned by the
 * current user. Saves and deletes take a lock keyed by the record id, so concurrent writes to the
 * same id run one after another. A save either creates the record or updates the user's own copy.
 */
using System.Data;
using Oblatix.CyveTor.Server.Plugins;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Profiling;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.SyncedTimeEntries;

public class ConnectWiseSyncedTimeEntriesDatabase : IDocumentDatabase, ITenantDataDeleter
{
    private readonly DocumentDatabaseWithCachingFactory _documentDatabaseFactory;
    private readonly ITenantAccessor _tenantAccessor;
    /// <summary>
    /// Null until Configure assigns it, so calls made before Configure fail.
    /// </summary>
    private DocumentDatabaseWithCaching<SyncedTimeEntriesByDayDocument, int, SyncedTimeEntriesByDayDocument> _documentDatabase = null!;
    private readonly AsyncLockWithKey _updateLock = new(true);
    /// <summary>
    /// Resolved on every access, so each call uses the user of the tenant context that is current
    /// at that moment.
    /// </summary>
    private Tenant Tenant => _tenantAccessor.Tenant;

    public ConnectWiseSyncedTimeEntriesDatabase(DocumentDatabaseWithCachingFactory documentDatabaseFactory, ITenantAccessor tenantAccessor)
    {
        _documentDatabaseFactory = documentDatabaseFactory;
        _tenantAccessor = tenantAccessor;
    }

    public async Task<SyncedTimeEntriesByDay[]> GetAllAsync(CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task("ConnectWiseSyncTimeEntriesDatabase.GetAllAsync");
        var userId = Tenant.UserId;
        // Loads every document of this type and filters by owner in memory, so other users'
        // records are never returned.
        return (await _documentDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
            .Where(d => d.OwnerId == userId)
            .Select(i => i.CreateFromDocument())
            .ToArray();
    }

    public async Task<SyncedTimeEntriesByDay> SaveAsync(SyncedTimeEntriesByDay syncedTimeEntries, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task("ConnectWiseSyncTimeEntriesDatabase.SaveAsync");
        using var __ = await _updateLock.LockAsync(syncedTimeEntries.Id.ToString(), cancellationToken).ConfigureAwait(false);
        
        var userId = Tenant.UserId;
        var existing = await _documentDatabase.GetSingleAsync(syncedTimeEntries.Id, cancellationToken).ConfigureAwait(false);
        // A missing document, or one with no timestamp, is treated as absent and gets created
        // rather than updated.
        if (existing is not { Timestamp: not null })
        {
            return (await _documentDatabase.CreateAsync(syncedTimeEntries.CreateDto(userId), cancellationToken).ConfigureAwait(false)).CreateFromDocument();
        }

        // A record with the same id owned by another user is never overwritten. A concurrency
        // exception is thrown instead.
        if (existing.OwnerId != userId)
        {
            throw new DBConcurrencyException($"ConnectWise sync time entries {existing.Id} not found");
        }

        var document = syncedTimeEntries.CreateDto(userId);

        return (await _documentDatabase.UpdateAsync(document, cancellationToken).ConfigureAwait(false)).CreateFromDocument();
    }

    public async Task DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        using var _ = Profiler.Task("ConnectWiseSyncTimeEntriesDatabase.DeleteAsync");
        using var __ = await _updateLock.LockAsync(id.ToString(), cancellationToken).ConfigureAwait(false);
        
        var document = await _documentDatabase.GetSingleAsync(id, cancellationToken).ConfigureAwait(false);
        // A missing record or one owned by someone else is ignored silently, so repeating a delete
        // has no effect.
        if (document == null || document.OwnerId != Tenant.UserId)
        {
            return;
        }

        await _documentDatabase.DeleteAsync(document, cancellationToken).ConfigureAwait(false);
    }

    public async Task DeleteAllForTenantAsync(CancellationToken cancellationToken = default)
    {
        var userId = Tenant.UserId;
        var all = await _documentDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // Each id goes through DeleteAsync, so each delete re-reads its document and takes its own
        // per-id lock.
        foreach (var id in all.Where(lt => lt.OwnerId == userId).Select(lt => lt.Id))
        {
            await DeleteAsync(id, cancellationToken).ConfigureAwait(false);
        }
    }

    public void Configure()
    {
        // Timestamp and OwnerId are kept as document metadata rather than in the serialized body.
        // The next timestamp is derived from the previous one through RandomSequence, and the
        // metadata callback copies these values back onto the object when it is loaded.
        DocumentConfiguration<SyncedTimeEntriesByDayDocument> documentConfiguration = DocumentConfiguration.Create<SyncedTimeEntriesByDayDocument>()
            .SetDocumentType("ConnectWisePSASyncedTimeEntries")
            .SetId(e => e.Id)
            .SetComputedOwner(lt => lt.OwnerId?.ToString())
            .SetComputedTimestamp(e => e.Timestamp, t => RandomSequence.Parse(t).Next().Format())
            .SetUpdatedUtcTime(e => e.UpdatedUtcTime)
            .DoNotSerialize(e => e.Timestamp)
            .DoNotSerialize(o => o.OwnerId)
            .SetUpdateDocumentMetadata((d, dm) =>
            {
                d.Id = Convert.ToInt32(dm.Id); 
                // The owner is stored as a string in metadata and parsed back to an int. A record
                // with no owner gets a null OwnerId.
                d.OwnerId = dm.Owner != null ? Convert.ToInt32(dm.Owner) : null;
                d.Timestamp = dm.Timestamp;
                d.UpdatedUtcTime = dm.UpdatedUtcTime;
                return d;
            });
        
        // Model and DTO are the same type, so both casts return their input unchanged. Ids are
        // converted between int and string for the store, and the DTO timestamp is parsed as a
        // RandomSequence.
        _documentDatabase = _documentDatabaseFactory.Create(DocumentDatabaseWithCachingConfiguration.Create(documentConfiguration,
            castToModel: static d => d,
            getId: Convert.ToInt32,
            castToDto: static d => d,
            convertIdToDto: Convert.ToString!,
            getDtoId: static e => e.Id,
            getDtoTimestamp: static d => RandomSequence.Parse(d.Timestamp),
            getDtoUpdated: static t => t.UpdatedUtcTime,
            TimeSpan.FromMinutes(5)));
    }
}
