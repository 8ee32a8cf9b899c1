/*
 * Stand-in for the ConnectWise Manage server: one set of tables (Table) per Configuration base
 * path, held in memory for the life of the process. Rows are kept as JSON objects, so callers
 * always get copies; reads filter with a ConnectWise condition string (Condition), order by id and
 * page (1-based, 25 a page unless asked). A missing id throws KeyNotFoundException where the server
 * answers 404.
 */
using System.Collections.Concurrent;

namespace Connectwise.Client;

internal sealed class InMemoryStore
{
    private static readonly ConcurrentDictionary<string, InMemoryStore> StoresByBasePath = new();
    private readonly ConcurrentDictionary<Type, object> _tables = new();

    public static Table<T> Table<T>(Configuration configuration)
        => (Table<T>)StoresByBasePath.GetOrAdd(configuration.BasePath ?? "", _ => new InMemoryStore())
            ._tables.GetOrAdd(typeof(T), _ => new Table<T>());
}
