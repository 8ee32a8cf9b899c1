/*
 * Reads the data protection keys kept, encrypted, under one key of the settings: the stored
 * element's children, or none where nothing is stored yet.
 */
using System.Xml.Linq;
using Oblatix.CyveTor.Shared.AppSettings;

public partial class GlobalSettingsXmlRepository
{
  private static IReadOnlyCollection<XElement> GetAllElements(IGlobalAppSettingsSnapshot snapshot)
  {
    var encryptedElements = snapshot.Get<string>(KEYS);
    return encryptedElements == null ? [] : XElement.Parse(TripleDesCipher.DecryptText(encryptedElements)).Elements().ToArray();
  }
}
