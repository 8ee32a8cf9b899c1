/*
 * Stand-in for the ConnectWise Manage SDK model: the dates the server keeps on a record, sent as
 * _info (condition paths _info/dateEntered, _info/lastUpdated).
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Connectwise.Model;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class RecordInfo
{
    public DateTime? DateEntered { get; set; }
    public DateTime? LastUpdated { get; set; }
}
