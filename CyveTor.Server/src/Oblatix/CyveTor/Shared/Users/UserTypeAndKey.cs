/*
 * Names a user by type and key in one text, e.g. for a lock per user.
 */
namespace Oblatix.CyveTor.Shared.Users;

public static class UserTypeAndKey
{
    public static string Format(string userType, string userKey) => $"{userType}:{userKey}";
}
