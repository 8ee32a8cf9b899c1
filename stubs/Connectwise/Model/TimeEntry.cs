/*
 * Stand-in for the ConnectWise Manage SDK model: a time entry, with the fields the plug-in reads
 * and writes. Enums travel as their names, as in the ConnectWise JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Connectwise.Model;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class TimeEntry
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum BillableOptionEnum
    {
        Billable,
        DoNotBill,
        NoCharge
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ChargeToTypeEnum
    {
        ServiceTicket,
        ProjectTicket,
        ChargeCode
    }

    public int Id { get; set; }
    public MemberReference Member { get; set; }
    public int? ChargeToId { get; set; }
    public ChargeToTypeEnum? ChargeToType { get; set; }
    public DateTime TimeStart { get; set; }
    public DateTime? TimeEnd { get; set; }
    public double? ActualHours { get; set; }
    public BillableOptionEnum? BillableOption { get; set; }
    public string Notes { get; set; }

    public string ToJson() => JsonConvert.SerializeObject(this, Formatting.Indented);
}
