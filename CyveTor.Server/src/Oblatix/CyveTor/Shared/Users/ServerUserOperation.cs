/*
 * What may be done to a user's account.
 */
namespace Oblatix.CyveTor.Shared.Users;

public enum ServerUserOperation
{
    ChangeEmail,
    ResetPassword,
    Lock,
    Unlock,
    Activate,
    Delete
}
