/*
 * Stand-in for the ConnectWise Manage SDK model: a project ticket; the plug-in filters tickets by
 * closed flag, closed date and last update.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Connectwise.Model;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class ProjectTicket
{
    public int Id { get; set; }
    public bool ClosedFlag { get; set; }
    public DateTime? ClosedDate { get; set; }

    [JsonProperty("_info")]
    public RecordInfo Info { get; set; }
}
