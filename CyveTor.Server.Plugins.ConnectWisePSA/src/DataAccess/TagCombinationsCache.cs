/*
 * Keeps stored tag combinations in memory for an hour, so repeated reads skip the
 * ITagCombinationStore. Entries are keyed by the current user's id when multitenancy is on and by
 * -1 otherwise, in which case all users share one entry. GetAsync fills the cache on a miss, and
 * the other methods let callers replace or drop an entry.
 */
using Oblatix.CyveTor.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Security;

namespace CyveTor.Server.Plugins.ConnectWisePSA.DataAccess;

public class TagCombinationsCache
{
  /// <summary>
  /// Shared cache key used when multitenancy is off or a null user id is passed in.
  /// </summary>
  private const int NoTenantUserId = -1;
  private readonly IMultitenancySettings _multitenancySettings;
  private readonly IUserAccessor _userAccessor;
  private readonly ITagCombinationStore _tagCombinationStore;
  private readonly LruCache<int?, TagCombinationsCacheObject> _cache;

  public TagCombinationsCache(
    IMultitenancySettings multitenancySettings,
    IUserAccessor userAccessor,
    ITagCombinationStore tagCombinationStore
  )
  {
    _cache = new LruCache<int?, TagCombinationsCacheObject>(timeToLive: TimeSpan.FromHours(1));
    _multitenancySettings = multitenancySettings;
    _userAccessor = userAccessor;
    _tagCombinationStore = tagCombinationStore;
  }

  public async Task<StoredTagCombinations?> GetAsync(CancellationToken cancellationToken = default)
  {
    var userId = _multitenancySettings.Enabled ? _userAccessor.User.UserId : NoTenantUserId;
    if (_cache.TryGetValue(userId, out var savedTagCombination))
    {
      return savedTagCombination.TagCombinations;
    }

    var tagCombinations = await _tagCombinationStore.GetAsync(cancellationToken).ConfigureAwait(false);

    // A null result from the store is not cached, so the next call asks the store again.
    if (tagCombinations == null)
    {
      return null;
    }

    UpdateCache(new TagCombinationsCacheObject(userId, tagCombinations));
    return tagCombinations;
  }

  /// <summary>
  /// Drops the cached entry for the user, where null means the shared key, then calls the store's
  /// DeleteAsync, which takes no user id.
  /// </summary>
  public async Task DeleteFromCacheAndDatabaseAsync(int? userId)
  {
    int id = userId ?? NoTenantUserId;
    if (_cache.TryGetValue(id, out var savedTagCombination))
    {
      _cache.Remove(id);
    }

    await _tagCombinationStore.DeleteAsync().ConfigureAwait(false);
  }

  public void InvalidateCache(int? userId)
  {
    _cache.Remove(userId ?? NoTenantUserId);
  }

  public void UpdateCache(TagCombinationsCacheObject savedTagCombination)
  {
    _cache[savedTagCombination.OwnerId ?? NoTenantUserId] = savedTagCombination;
  }
}

public record TagCombinationsCacheObject(int? OwnerId, StoredTagCombinations TagCombinations);
