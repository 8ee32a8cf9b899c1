/*
 * Hashes a license key by taking the MD5 digest of its UTF-8 bytes and Base64-encoding it, with
 * one algorithm instance shared by all calls.
 */
namespace Oblatix.CyveTor.Server.Licensing
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    public static class LicenseKeyHashGenerator
    {
        private static readonly HashAlgorithm HashAlgorithm = MD5.Create();

        public static string GenerateHash(string licenseKey)
        {
            var bytes = Encoding.UTF8.GetBytes(licenseKey);
            var hash = HashAlgorithm.ComputeHash(bytes);
            // The 16-byte digest always encodes to 24 characters.
            return Convert.ToBase64String(hash);
        }
    }
}
