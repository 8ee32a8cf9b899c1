/*
 * The plug-in's tag combinations, kept as one JSON value under its own key in the current settings
 * scope (the tenant's under multitenancy, else the server-wide one); each combination's custom
 * data is a ConnectWiseTagCombinationCustomData.
 */
using Oblatix.CyveTor.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Server.Plugins.ConnectWisePSA.DataAccess;

public class ConnectWiseTagCombinationStore(GlobalAppSettings appSettings) : ITagCombinationStore
{
  public const string SettingsKey = "connectWise.tagCombinations";

  public Task<StoredTagCombinations?> GetAsync(CancellationToken cancellationToken = default)
  {
    return Task.FromResult(appSettings.GetSnapshot().Get<StoredTagCombinations>(SettingsKey));
  }

  public async Task DeleteAsync(CancellationToken cancellationToken = default)
  {
    using var updater = await appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
    updater.Update(SettingsKey, null);
    await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
  }
}
