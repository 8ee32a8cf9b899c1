/*
 * Outcome of checking a client user, answered by its name: the user can sign in, the user's
 * accounts are all locked and need a new password, or the user is not valid.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ClientValidStatus
    {
        Ok,
        NeedNewPassword,
        Invalid
    }
}
