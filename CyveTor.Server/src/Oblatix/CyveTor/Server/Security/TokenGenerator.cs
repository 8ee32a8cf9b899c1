/*
 * Makes random secrets: tokens, cookie secrets and the like.
 */
using System.Security.Cryptography;

namespace Oblatix.CyveTor.Server.Security;

public class TokenGenerator
{
    public string Generate() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
}
