/*
 * Gives the links that the server's answers point to.
 */
namespace Oblatix.CyveTor.Server.Links;

public interface IUris
{
    /// <summary>
    /// Where a client signs in.
    /// </summary>
    string Token();
}
