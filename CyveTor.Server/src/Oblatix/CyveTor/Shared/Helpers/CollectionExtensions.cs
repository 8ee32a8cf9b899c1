/*
 * Removes many items from a collection.
 */
namespace Oblatix.CyveTor.Shared.Helpers;

public static class CollectionExtensions
{
    public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            collection.Remove(item);
        }
    }
}
