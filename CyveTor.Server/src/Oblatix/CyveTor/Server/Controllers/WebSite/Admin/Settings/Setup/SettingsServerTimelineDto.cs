/*
 * Turns a SettingsServerTimeline into its serializable form, and returns null for a null input.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup
{
    public class SettingsServerTimelineDto
    {
        public string? SchemaName { get; set; }
        public string? Home { get; set; }

        public static SettingsServerTimelineDto? Create(SettingsServerTimeline? timeline)
        {
            if (timeline == null)
            {
                return null;
            }

            // Home is written only when it differs from the default, using an ordinal comparison:
            // "device" becomes null, but "Device" is kept.
            return new()
            {
                SchemaName = timeline.SchemaName,
                Home = timeline.Home == SettingsServerTimeline.DefaultHome ? null : timeline.Home
            };
        }
    }
}
