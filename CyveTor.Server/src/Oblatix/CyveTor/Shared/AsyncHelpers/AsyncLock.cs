/*
 * A lock that can be awaited: one holder at a time, released when the returned scope is
 * disposed.
 */
namespace Oblatix.CyveTor.Shared.AsyncHelpers;

public class AsyncLock
{
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public async Task<IDisposable> LockAsync(CancellationToken cancellationToken = default)
    {
        await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        return new Releaser(() => _semaphore.Release());
    }

    internal sealed class Releaser(Action release) : IDisposable
    {
        private Action? _release = release;

        public void Dispose() => Interlocked.Exchange(ref _release, null)?.Invoke();
    }
}
