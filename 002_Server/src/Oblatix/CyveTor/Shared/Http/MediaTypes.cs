/*
 * Media types that the server answers in.
 */
namespace Oblatix.CyveTor.Shared.Http;

public static class MediaTypes
{
    public const string ApplicationJson = "application/json";
}
