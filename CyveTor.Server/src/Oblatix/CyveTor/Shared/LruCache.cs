/*
 * A small in-memory cache: an entry lives for the time to live given at construction, counted
 * from when it was set; past that it reads as missing. When more than Capacity entries are held,
 * the least recently used one is dropped. Safe to use from several threads.
 */
namespace Oblatix.CyveTor.Shared;

public class LruCache<TKey, TValue>
{
    private const int Capacity = 1000;
    private readonly TimeSpan _timeToLive;
    private readonly Dictionary<TKey, LinkedListNode<(TKey Key, TValue Value, DateTimeOffset Expires)>> _entries = new();
    private readonly LinkedList<(TKey Key, TValue Value, DateTimeOffset Expires)> _usage = new();

    public LruCache(TimeSpan timeToLive)
    {
        _timeToLive = timeToLive;
    }

    public TValue this[TKey key]
    {
        set
        {
            lock (_entries)
            {
                RemoveEntry(key);
                _entries[key] = _usage.AddFirst((key, value, DateTimeOffset.UtcNow + _timeToLive));
                if (_entries.Count > Capacity)
                {
                    RemoveEntry(_usage.Last!.Value.Key);
                }
            }
        }
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        lock (_entries)
        {
            if (_entries.TryGetValue(key, out var node) && node.Value.Expires > DateTimeOffset.UtcNow)
            {
                _usage.Remove(node);
                _usage.AddFirst(node);
                value = node.Value.Value;
                return true;
            }

            RemoveEntry(key);
            value = default!;
            return false;
        }
    }

    public void Remove(TKey key)
    {
        lock (_entries)
        {
            RemoveEntry(key);
        }
    }

    private void RemoveEntry(TKey key)
    {
        if (_entries.Remove(key, out var node))
        {
            _usage.Remove(node);
        }
    }
}
