/*
 * Changes the settings of one scope. Reads see the changes made so far; CommitAsync stores them.
 * The scope stays locked for other updaters until the updater is disposed.
 */
namespace Oblatix.CyveTor.Shared.AppSettings;

public interface IGlobalAppSettingsUpdater : IGlobalAppSettingsSnapshot, IDisposable
{
    void Update(string key, object? value, UpdateOptions options = UpdateOptions.None);

    Task CommitAsync(CancellationToken cancellationToken = default);
}
