/*
 * The cryptography information of one licensed product: its name, its private key text and key
 * length, the RSA provider that signs, and the signatures made from the key. The product's hidden
 * key material is not part of this source, so a product set up by name holds only its name.
 */
using System.Security.Cryptography;

internal class AutoTagSettings
{
    public string Name { get; set; }

    /// <summary>
    /// The private key text; null for a product that can only verify keys.
    /// </summary>
    public string Description { get; set; }

    public int Limit { get; set; }

    public RSACryptoServiceProvider RsaKey { get; set; }

    public byte[] Payload { get; set; }

    public byte[] Preview { get; set; }

    /// <summary>
    /// Sets the product up by its name.
    /// </summary>
    public void __neac246d156cce3167223053c(string productName)
    {
        Name = productName;
    }
}
