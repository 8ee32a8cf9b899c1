/*
 * Decrypts the plug-in's secrets with the server's 3DES key (TripleDesCipher).
 */
namespace CyveTor.Server.Plugins.ConnectWisePSA.Settings;

public class TripleDesEncryptionService : IEncryptionService
{
    public string Decrypt(string encryptedText) => TripleDesCipher.DecryptText(encryptedText);
}
