/*
 * Describes one published timeline by its schema name and home, where a missing home means the
 * device home. Includes tests whether a given schema name and home refer to this timeline.
 */
using System;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup
{
    public static class TimelineHome
    {
        public static readonly string Device = "device";
        public static readonly string Server = "server";
    }

    public class SettingsServerTimeline
    {
        public string SchemaName { get; }

        public static readonly string DefaultHome = TimelineHome.Device;

        public string Home { get; }

        public SettingsServerTimeline(string schemaName, string? home)
        {
            SchemaName = schemaName;
            Home = home ?? DefaultHome;
        }

        /// <summary>
        /// Both parts compare case-insensitively and a null home counts as "device", so ("Foo",
        /// null) matches a timeline built as ("foo", "Device").
        /// </summary>
        public bool Includes(string timelineSchemaName, string? home)
        {
            return string.Equals(SchemaName, timelineSchemaName, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(Home, home ?? DefaultHome, StringComparison.OrdinalIgnoreCase);
        }
    }
}
