/*
 * A plug-in's store of tag combinations (which of its items a tag stands for), for the current
 * tenant.
 */
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;

namespace Oblatix.CyveTor.Plugins.TagCombinationsStore;

public interface ITagCombinationStore
{
    /// <summary>
    /// Null when nothing is stored.
    /// </summary>
    Task<StoredTagCombinations?> GetAsync(CancellationToken cancellationToken = default);

    Task DeleteAsync(CancellationToken cancellationToken = default);
}
