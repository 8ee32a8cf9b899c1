/*
 * Keeps settings as JSON values by key in scopes (server-wide, per user, per tenant) in the
 * server's database. Snapshots read a scope; updaters change one and commit the changes in one
 * save, holding a lock on the scope so that read-modify-write steps don't overlap. Without a
 * scope, the current one is used: the tenant's under multitenancy, else the server-wide one.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Entities;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace Oblatix.CyveTor.Shared.AppSettings;

public class GlobalAppSettings(IDbContextFactory<ServerDbContext> dbContextFactory, ITenantAccessor tenantAccessor)
{
    private readonly IDbContextFactory<ServerDbContext> _dbContextFactory = dbContextFactory;
    private readonly AsyncLockWithKey _updateLock = new(true);

    private string CurrentScope => tenantAccessor.Tenant.UserId is { } tenantUserId
        ? SettingsScopes.Tenant(tenantUserId)
        : SettingsScopes.Global;

    /// <summary>
    /// A snapshot is always read from the database; cached snapshots are not kept, so the flag
    /// changes nothing.
    /// </summary>
    public IGlobalAppSettingsSnapshot GetSnapshot(string? scope = null, bool cached = false)
    {
        scope ??= CurrentScope;
        using var db = _dbContextFactory.CreateDbContext();
        return new Snapshot(scope, db.Settings.AsNoTracking().Where(s => s.Scope == scope).ToDictionary(s => s.Key, s => s.Value));
    }

    /// <summary>
    /// The server-wide scope, whatever scope is named.
    /// </summary>
    public IGlobalAppSettingsSnapshot GetSnapshotForGlobalScope(string? scope = null, bool cached = false)
        => GetSnapshot(SettingsScopes.Global, cached);

    public Task<IGlobalAppSettingsUpdater> GetUpdaterForGlobalScopeAsync(CancellationToken cancellationToken = default)
        => GetUpdaterAsync(SettingsScopes.Global, cancellationToken);

    public Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(CancellationToken cancellationToken = default)
        => GetUpdaterAsync(CurrentScope, cancellationToken);

    private async Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(string scope, CancellationToken cancellationToken)
    {
        var scopeLock = await _updateLock.LockAsync(scope, cancellationToken).ConfigureAwait(false);
        try
        {
            return new Updater(scope, ((Snapshot)GetSnapshot(scope)).Values, scopeLock, this);
        }
        catch
        {
            scopeLock.Dispose();
            throw;
        }
    }

    private class Snapshot(string scope, Dictionary<string, string> values) : IGlobalAppSettingsSnapshot
    {
        public string Scope { get; } = scope;
        public Dictionary<string, string> Values { get; } = values;

        public string? GetJson(string key) => Values.GetValueOrDefault(key);

        public bool CanUpdate(string scope) => Scope == scope;
    }

    private sealed class Updater(string scope, Dictionary<string, string> values, IDisposable scopeLock, GlobalAppSettings owner)
        : Snapshot(scope, values), IGlobalAppSettingsUpdater
    {
        private readonly Dictionary<string, string?> _changes = new();

        public void Update(string key, object? value, UpdateOptions options = UpdateOptions.None)
        {
            var json = value == null && options == UpdateOptions.None ? null : JsonConvert.SerializeObject(value);
            _changes[key] = json;
            if (json == null)
            {
                Values.Remove(key);
            }
            else
            {
                Values[key] = json;
            }
        }

        public async Task CommitAsync(CancellationToken cancellationToken = default)
        {
            await using var db = await owner._dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
            foreach (var (key, json) in _changes)
            {
                var stored = await db.Settings.FindAsync([Scope, key], cancellationToken).ConfigureAwait(false);
                if (json == null)
                {
                    if (stored != null) db.Settings.Remove(stored);
                }
                else if (stored == null)
                {
                    db.Settings.Add(new Setting { Scope = Scope, Key = key, Value = json });
                }
                else
                {
                    stored.Value = json;
                }
            }

            await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            _changes.Clear();
        }

        public void Dispose() => scopeLock.Dispose();
    }
}
