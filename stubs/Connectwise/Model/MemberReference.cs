/*
 * Stand-in for the ConnectWise Manage SDK model: the member that a time entry belongs to (condition
 * path member/identifier).
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Connectwise.Model;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class MemberReference
{
    public string Identifier { get; set; }
}
