/*
 * Turns an unexpected null into an exception that names what was missing.
 */
namespace Oblatix.CyveTor.Shared;

public static class ObjectExtensions
{
    public static T MustNotBeNull<T>(this T? value, string? name = null) where T : class
        => value ?? throw new InvalidOperationException($"{name ?? typeof(T).Name} must not be null.");
}
