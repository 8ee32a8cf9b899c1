/*
 * Media type names that the server writes in Content-Type headers.
 */
namespace Oblatix.CyveTor.Shared.Http;

public static class MediaTypes
{
    public const string ApplicationJson = "application/json";
}
