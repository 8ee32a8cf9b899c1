/*
 * Decrypts the secrets that the plug-in keeps encrypted in its settings (the ConnectWise private
 * key).
 */
namespace CyveTor.Server.Plugins.ConnectWisePSA.Settings;

public interface IE
{
    string Decrypt(string encryptedText);
}
