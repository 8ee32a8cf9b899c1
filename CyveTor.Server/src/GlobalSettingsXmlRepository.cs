/*
 * Persists data protection key XML inside the server-wide application settings. New keys are
 * appended to the existing elements, and the whole set is re-wrapped, encrypted as one string and
 * committed under a single settings key. Reads use a global-scope snapshot and fail unless that
 * snapshot reports it can update the global scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ExceptionHandling;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.Extensions.Logging;

public partial class GlobalSettingsXmlRepository : IXmlRepository
{
  private const string KEYS = "keys.dataProtection";
  private readonly GlobalAppSettings _globalAppSettings;
  private readonly ILogger<GlobalSettingsXmlRepository> _logger;

  public GlobalSettingsXmlRepository(GlobalAppSettings globalAppSettings, ILogger<GlobalSettingsXmlRepository> logger)
  {
    _globalAppSettings = globalAppSettings;
    _logger = logger;
  }

  public IReadOnlyCollection<XElement> GetAllElements()
  {
    IGlobalAppSettingsSnapshot snapshot = _globalAppSettings.GetSnapshotForGlobalScope();

    // A snapshot that cannot update the global scope makes the read throw instead of returning an
    // empty collection.
    if (!snapshot.CanUpdate(SettingsScopes.Global))
    {
      throw new InvalidOperationException("Serverwide settings updater not found");
    }

    return GetAllElements(snapshot);
  }

  /// <summary>
  /// Blocks on the async store, so the caller's thread waits until the commit completes.
  /// </summary>
  public void StoreElement(XElement element, string friendlyName)
    => StoreElementAsync(element).GetAwaiter().GetResult();

  private async Task StoreElementAsync(XElement element)
  {
    using IGlobalAppSettingsUpdater changeUpdater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync().ConfigureAwait(false);

    // Rebuilds the full list from the updater's current view plus the new element, so each store
    // rewrites every key rather than adding one.
    var storedElement = new XElement("keys.dataProtection", GetAllElements(changeUpdater).Append(element));

    // The root is serialized without indentation before encryption, and the result replaces the
    // previous value for this key.
    changeUpdater.Update(KEYS, TripleDesCipher.EncryptText(storedElement.ToString(SaveOptions.DisableFormatting)));

    await changeUpdater
      .CommitAsync()
      .ConfigureAwaitFalse();
  }
}
