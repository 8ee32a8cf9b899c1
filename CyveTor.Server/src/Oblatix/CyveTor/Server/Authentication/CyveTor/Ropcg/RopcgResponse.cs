/*
 * JSON reply of RopcgMiddleware; null properties are omitted, so each reply carries only token or
 * only error.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.Authentication.CyveTor.Ropcg;

public class RopcgResponse
{
  [JsonProperty("token", NullValueHandling = NullValueHandling.Ignore)]
  public string? Token { get; set; }

  [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
  public string? Error { get; set; }

  [JsonProperty("error_description", NullValueHandling = NullValueHandling.Ignore)]
  public string? ErrorDescription { get; set; }
}
