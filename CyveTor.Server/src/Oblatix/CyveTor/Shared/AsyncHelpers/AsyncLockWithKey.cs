/*
 * One awaitable lock per key: holders of different keys don't wait for each other, holders of the
 * same key run one at a time. With removeUnusedKeys, a key's lock is dropped once nobody holds or
 * waits for it.
 */
namespace Oblatix.CyveTor.Shared.AsyncHelpers;

public class AsyncLockWithKey
{
    private readonly bool _removeUnusedKeys;
    private readonly Dictionary<string, (SemaphoreSlim Semaphore, int Users)> _locks = new();

    public AsyncLockWithKey(bool removeUnusedKeys)
    {
        _removeUnusedKeys = removeUnusedKeys;
    }

    public async Task<IDisposable> LockAsync(string key, CancellationToken cancellationToken = default)
    {
        SemaphoreSlim semaphore;
        lock (_locks)
        {
            var entry = _locks.TryGetValue(key, out var held) ? held : (Semaphore: new SemaphoreSlim(1, 1), Users: 0);
            semaphore = entry.Semaphore;
            _locks[key] = (semaphore, entry.Users + 1);
        }

        try
        {
            await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            Leave(key);
            throw;
        }

        return new AsyncLock.Releaser(() =>
        {
            semaphore.Release();
            Leave(key);
        });
    }

    private void Leave(string key)
    {
        lock (_locks)
        {
            var entry = _locks[key];
            if (entry.Users == 1 && _removeUnusedKeys)
            {
                _locks.Remove(key);
            }
            else
            {
                _locks[key] = (entry.Semaphore, entry.Users - 1);
            }
        }
    }
}
