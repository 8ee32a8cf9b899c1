/*
 * Stand-in for the ConnectWise Manage SDK model: a charge code; the plug-in filters charge codes by
 * when they were entered.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Connectwise.Model;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class ChargeCode
{
    public int Id { get; set; }

    [JsonProperty("_info")]
    public RecordInfo Info { get; set; }
}
