/*
 * Why the current licence no longer covers a user.
 */
namespace Oblatix.CyveTor.Shared.Licences;

public enum LicenceError
{
    ThisUserIsNotPartOfYourCurrentLicence,
    LimitOfActiveUsersWasReached
}
