/*
 * The legacy shape of a client's server settings: the server URL, the credentials, whether
 * screenshots are published, and the timelines published to the server.
 */
namespace Oblatix.CyveTor.Shared.UserSettings.Dto;

public class CyveTorSettingsServer
{
    public string? Url { get; set; }
    public string? Username { get; set; }
    public string? Password { get; set; }
    public bool PublishScreenshots { get; set; }
    public CyveTorSettingsServerPublishedTimeline[]? PublishedTimelines { get; set; }
}
