/*
 * Stand-in for the ConnectWise Manage SDK model: the member whose keys the connection uses.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Connectwise.Model;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class MyMemberInfo
{
    public int Id { get; set; }
    public string Identifier { get; set; }
}
