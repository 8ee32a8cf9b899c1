/*
 * The error codes of sign-in answers.
 */
namespace Oblatix.CyveTor.Shared.Authentication;

public static class AuthenticationErrorCodes
{
    public const string ClientUpgradeRequired = "client_upgrade_required";
}
