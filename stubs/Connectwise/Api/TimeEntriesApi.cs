/*
 * Stand-in for the ConnectWise Manage SDK's time entry API, served from the in-memory store of the
 * configuration's base path: paged reads filtered by a condition string, create (a new
 * id when the entry has none), replace, set one field, delete. A missing id throws
 * KeyNotFoundException.
 */
using Connectwise.Client;
using Connectwise.Model;

namespace Connectwise.Api;

public class TimeEntriesApi
{
    private readonly Table<TimeEntry> _table;

    public TimeEntriesApi(Configuration configuration) => _table = InMemoryStore.Table<TimeEntry>(configuration);

    public Task<List<TimeEntry>> GetTimeEntriesAsync(string conditions = null, int? page = null, int? pageSize = null, CancellationToken cancellationToken = default)
        => Task.FromResult(_table.Query(conditions, page, pageSize));

    public Task<TimeEntry> PostTimeEntryAsync(TimeEntry timeEntry, CancellationToken cancellationToken = default)
        => Task.FromResult(_table.Add(timeEntry));

    public Task<TimeEntry> PutTimeEntryAsync(int id, TimeEntry timeEntry, CancellationToken cancellationToken = default)
        => Task.FromResult(_table.Replace(id, timeEntry));

    /// <summary>
    /// Sets one field, named by its JSON name (e.g. "notes"), and keeps the rest of the entry.
    /// </summary>
    public Task<TimeEntry> PatchTimeEntryAsync(int id, string field, object value, CancellationToken cancellationToken = default)
        => Task.FromResult(_table.Patch(id, field, value));

    public Task DeleteTimeEntryAsync(int id, CancellationToken cancellationToken = default)
    {
        _table.Delete(id);
        return Task.CompletedTask;
    }
}
