/*
 * Reads and writes the users' custom work times in the settings (key workTime.customWorkTime).
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.SiteSettings;

public static class WorkTimeSettingsExtensions
{
    private const string CustomWorkTimeKey = "workTime.customWorkTime";

    public static List<CustomWorkTime> GetWorkTimeCustomWorkTime(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<List<CustomWorkTime>>(CustomWorkTimeKey) ?? [];

    public static void SetWorkTimeCustomWorkTime(this IGlobalAppSettingsUpdater updater, List<CustomWorkTime> customWorkTimes)
        => updater.Update(CustomWorkTimeKey, customWorkTimes);
}
