/*
 * Reads a settings value as a typed object; a missing key gives the type's default.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.AppSettings;

public static class GlobalAppSettingsSnapshotExtensions
{
    public static T? Get<T>(this IGlobalAppSettingsSnapshot snapshot, string key)
    {
        var json = snapshot.GetJson(key);
        return json == null ? default : JsonConvert.DeserializeObject<T>(json);
    }
}
