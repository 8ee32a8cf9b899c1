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
    var storedElement = snapshot.Get<string>(KEYS);
    return storedElement == null ? [] : XElement.Parse(TripleDesCipher.DecryptText(storedElement)).Elements().ToArray();
  }
}
