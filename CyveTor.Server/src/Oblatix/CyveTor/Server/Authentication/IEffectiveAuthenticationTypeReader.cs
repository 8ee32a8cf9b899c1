/*
 * Gives the authentication type in force: CyveTor, Windows or MultiMethod.
 */
namespace Oblatix.CyveTor.Server.Authentication;

public interface IEffectiveAuthenticationTypeReader
{
    string Value { get; }
}
