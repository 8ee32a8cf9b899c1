/*
 * Stand-in server table (see InMemoryStore): the rows of one model type for one base path.
 */
using Newtonsoft.Json.Linq;

namespace Connectwise.Client;

internal sealed class Table<T>
{
    private readonly List<JObject> _rows = [];
    private int _lastId;

    public List<T> Query(string conditions, int? page, int? pageSize)
    {
        var matches = Condition.Parse(conditions);
        var size = pageSize ?? 25;
        lock (_rows)
        {
            return _rows.Where(matches).OrderBy(r => (int?)r["id"]).Skip(((page ?? 1) - 1) * size).Take(size)
                .Select(r => r.ToObject<T>()).ToList();
        }
    }

    /// <summary>
    /// Keeps the item's id when it has one, else gives it the next free id.
    /// </summary>
    public T Add(T item)
    {
        var row = JObject.FromObject(item);
        lock (_rows)
        {
            var id = (int?)row["id"] ?? 0;
            if (id == 0)
            {
                row["id"] = ++_lastId;
            }

            _lastId = Math.Max(_lastId, id);
            _rows.Add(row);
            return row.ToObject<T>();
        }
    }

    public T Replace(int id, T item)
    {
        var row = JObject.FromObject(item);
        row["id"] = id;
        lock (_rows)
        {
            _rows[_rows.IndexOf(Find(id))] = row;
            return row.ToObject<T>();
        }
    }

    /// <summary>
    /// Sets one field, named by its JSON property name in any case, and leaves the others.
    /// </summary>
    public T Patch(int id, string field, object value)
    {
        lock (_rows)
        {
            var row = Find(id);
            var name = row.Properties().FirstOrDefault(p => string.Equals(p.Name, field, StringComparison.OrdinalIgnoreCase))?.Name ?? field;
            row[name] = value is null ? JValue.CreateNull() : JToken.FromObject(value);
            return row.ToObject<T>();
        }
    }

    public void Delete(int id)
    {
        lock (_rows)
        {
            _rows.Remove(Find(id));
        }
    }

    public void Clear()
    {
        lock (_rows)
        {
            _rows.Clear();
        }
    }

    private JObject Find(int id)
        => _rows.FirstOrDefault(r => (int?)r["id"] == id) ?? throw new KeyNotFoundException($"{typeof(T).Name} {id} not found");
}
