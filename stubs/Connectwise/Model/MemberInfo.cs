/*
 * Stand-in for the ConnectWise Manage SDK model: a member of the ConnectWise company, as the member
 * list gives it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Connectwise.Model;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class MemberInfo
{
    public int Id { get; set; }
    public string Identifier { get; set; }
}
