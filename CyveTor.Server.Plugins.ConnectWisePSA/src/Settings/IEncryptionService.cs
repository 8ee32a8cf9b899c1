/*
 * Decrypts the secrets that the plug-in keeps encrypted in its settings (the ConnectWise private
 * key).
 */
namespace CyveTor.Server.Plugins.ConnectWisePSA.Settings;

public interface IEncryptionService
{
    string Decrypt(string encryptedText);
}
