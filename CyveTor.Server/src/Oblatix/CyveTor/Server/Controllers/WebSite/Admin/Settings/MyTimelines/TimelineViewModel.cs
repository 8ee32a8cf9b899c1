/*
 * Shape of one timeline row sent to the admin UI, with owner, key, schema, update state, device
 * and flags saying whether delete and merge are offered.
 */
using System.Diagnostics.CodeAnalysis;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Angular serialization")]
    public class TimelineViewModel
    {
        /// <summary>
        /// The null! initializers only silence nullable warnings, so these strings stay null until
        /// set.
        /// </summary>
        public string Username { get; set; } = null!;
        public string TimelineKey { get; set; } = null!;
        public string? SchemaName { get; set; }
        public string DisplayName { get; set; } = null!;
        public DateTime UpdatedUtcTime { get; set; }
        public int CurrentChangeId { get; set; }
        public string Version { get; set; } = null!;
        public string? DeviceDisplayName { get; set; }
        public bool CanDelete { get; set; }
        public bool CanMerge { get; set; }
    }
}
