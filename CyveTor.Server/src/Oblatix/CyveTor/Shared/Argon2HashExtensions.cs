/*
 * Hashes a secret with Argon2id under a new random salt, as hex text (salt, then hash), and checks
 * a secret against such a hash.
 */
using System.Security.Cryptography;
using System.Text;
using Konscious.Security.Cryptography;

namespace Oblatix.CyveTor.Shared;

public static class Argon2HashExtensions
{
    private const int SaltLength = 16;
    private const int HashLength = 32;

    public static string Argon2Hash(this string secret)
    {
        var salt = RandomNumberGenerator.GetBytes(SaltLength);
        return Convert.ToHexString(salt) + Convert.ToHexString(Hash(secret, salt));
    }

    /// <summary>
    /// Whether the text has the form that Argon2Hash gives.
    /// </summary>
    public static bool IsArgon2Hash(string hash)
        => hash.Length == 2 * (SaltLength + HashLength) && hash.All(Uri.IsHexDigit);

    public static bool Argon2Verify(this string secret, string hash)
    {
        var bytes = Convert.FromHexString(hash);
        return CryptographicOperations.FixedTimeEquals(Hash(secret, bytes[..SaltLength]), bytes[SaltLength..]);
    }

    private static byte[] Hash(string secret, byte[] salt)
    {
        using var argon2 = new Argon2id(Encoding.UTF8.GetBytes(secret))
        {
            Salt = salt,
            DegreeOfParallelism = 1,
            Iterations = 2,
            MemorySize = 19456,
        };
        return argon2.GetBytes(HashLength);
    }
}
