/*
 * The settings of one scope as read at one moment: a JSON value per key.
 */
namespace Oblatix.CyveTor.Shared.AppSettings;

public interface IGlobalAppSettingsSnapshot
{
    string Scope { get; }

    /// <summary>
    /// The JSON text stored under the key, or null.
    /// </summary>
    string? GetJson(string key);

    /// <summary>
    /// Whether this snapshot is of the named scope, so that an updater for it can be had.
    /// </summary>
    bool CanUpdate(string scope);
}
