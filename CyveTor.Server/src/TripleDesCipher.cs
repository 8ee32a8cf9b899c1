/*
 * Encrypts and decrypts strings with Triple DES, using a key and IV held in static delegates and
 * passing ciphertext as Base64 and plaintext as UTF-8. SetKey and SetIV must both be called first,
 * or either method throws. Each call builds a fresh transform from whatever the delegates return
 * at that moment.
 */
using System.Security.Cryptography;
using System.Text;

internal static class TripleDesCipher
{
    #pragma warning disable CS8618
    /// <summary>
    /// The lambda captures the caller's array reference, so changes the caller makes to that array
    /// later reach the next call.
    /// </summary>
    private static Func<byte[]> _key;
    private static Func<byte[]> _iv; 
    #pragma warning restore CS8618

    internal static void SetKey(byte[] key)
    {
        _key = () => key;
    }
    
    internal static void SetIV(byte[] iv)
        => _iv = () => iv;

    internal static string EncryptText(string clearText)
    {
        DieIfNotInitialized();

        byte[] clearBytes = Encoding.UTF8.GetBytes(clearText);
        
        using TripleDES       encryptor           = TripleDES.Create();
        using ICryptoTransform encryptionTransform = encryptor.CreateEncryptor(_key!(), _iv!());
        
        // With the default CBC mode and PKCS7 padding, output is padded to a multiple of 8 bytes;
        // for example, 5 UTF-8 bytes become 8.
        byte[]           encryptedBytes      = encryptionTransform.TransformFinalBlock(clearBytes, 0, clearBytes.Length);
        
        return Convert.ToBase64String(encryptedBytes);
    }
    
    internal static string DecryptText(string encryptedText)
    {
        DieIfNotInitialized();
        
        // Input that is not Base64 throws FormatException here, before any decryption.
        byte[] encryptedBytes = Convert.FromBase64String(encryptedText);
        
        using TripleDES       decryptor           = TripleDES.Create();
        using ICryptoTransform decryptionTransform = decryptor.CreateDecryptor(_key!(), _iv!());

        byte[] decryptedBytes = decryptionTransform.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
    
        return Encoding.UTF8.GetString(decryptedBytes);
    }

    private static void DieIfNotInitialized()
    {
        if (_key is null || _iv is null)
            throw new InvalidOperationException("Key and IV (salt) have to be initialized before using the methods.");
    }
}
