/*
 * Converts server connection settings between the legacy CyveTorSettingsServer shape and the
 * newer SettingsServer shape. CreateServerDtoFromLegacy builds the newer form from a legacy server
 * plus a separate publish interval, turning each published timeline into a SettingsServerTimeline
 * and then into a SettingsServerTimelineDto. CreateCyveTorSettingsServerFromJsonServer converts
 * back, keeping only the URL, credentials, screenshot flag and timelines. A timeline with a null
 * legacy home becomes "device", the DTO turns that back into null, and the reverse conversion
 * copies the null.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.UserSettings.Dto;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup
{
    public class SettingsServer
    {
        public string? Id { get; set; }
        public string? Url { get; set; }
        public string? AuthenticationType { get; set; }
        public string? Username { get; set; }
        public string? Password { get; set; }
        public string? AccessToken { get; set; }
        public string? RefreshToken { get; set; }
        public int? SyncInterval { get; set; }
        public int? TagRefreshInterval { get; set; }
        public KeyValuePair<string, string>[]? DefaultRequestHeaders { get; set; }
        public SettingsServerTimelineDto[]? Timelines { get; set; }
        public bool PublishScreenshots { get; set; }

        /// <summary>
        /// The legacy shape has no id or authentication type, so the URL doubles as the id and the
        /// type is always "Windows".
        /// </summary>
        public static SettingsServer CreateServerDtoFromLegacy(
            CyveTorSettingsServer server,
            int? publishInterval)
        {
            // SyncInterval keeps the publish interval only when it is neither null nor 60: 30
            // stays 30, while 60 and null both become null.
            return new SettingsServer
            {
                Id = server.Url,
                Url = server.Url,
                AuthenticationType = "Windows",
                Username = server.Username,
                Password = server.Password,
                AccessToken = null,
                RefreshToken = null,
                SyncInterval = publishInterval is not (null or 60) ? publishInterval : null,
                //Legacy server does not have tag refresh interval
                TagRefreshInterval = null,
                DefaultRequestHeaders = null,
                Timelines = server.PublishedTimelines?.Select(x => SettingsServerTimelineDto.Create(
                    new SettingsServerTimeline(x.TimelineType, x.TimelineHome)
                )).ToArray(),
                PublishScreenshots = server.PublishScreenshots,
            };
        }

        /// <summary>
        /// A null input returns null. The id, authentication type, tokens, intervals and headers
        /// have no legacy counterpart and are dropped.
        /// </summary>
        public static CyveTorSettingsServer? CreateCyveTorSettingsServerFromJsonServer(SettingsServer? server)
        {
            if (server == null)
            {
                return null;
            }

            return new CyveTorSettingsServer
            {
                Url = server.Url,
                Username = server.Username,
                Password = server.Password,
                PublishScreenshots = server.PublishScreenshots,
                PublishedTimelines = server.Timelines?.Select(_ => new CyveTorSettingsServerPublishedTimeline
                {
                    TimelineHome = _.Home,
                    TimelineType = _.SchemaName,
                }).ToArray()
            };
        }
    }
}
