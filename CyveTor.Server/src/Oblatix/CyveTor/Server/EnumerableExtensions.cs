/*
 * Provides one check that treats a null list and an empty list the same.
 */
using System.Diagnostics.CodeAnalysis;

namespace Oblatix.CyveTor.Server;

public static class EnumerableExtensions
{
    /// <summary>
    /// A false result lets the compiler treat the list as non-null afterwards.
    /// </summary>
    public static bool IsNullOrEmpty<T>([NotNullWhen(returnValue:false)] this IList<T>? collection) 
        => collection == null || collection.Count == 0;
}
