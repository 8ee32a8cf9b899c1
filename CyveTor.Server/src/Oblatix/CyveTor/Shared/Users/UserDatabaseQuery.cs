/*
 * Says which users a read of the user database returns: all of them, or those of one type and
 * key, or those with the given ids. Archived users are included by All and deleted ones are left
 * out unless IncludeMarkedAsDeleted is set.
 */
namespace Oblatix.CyveTor.Shared.Users;

public record UserDatabaseQuery
{
    public static UserDatabaseQuery All { get; } = new() { IncludeArchived = true };

    public bool IncludeArchived { get; init; }
    public bool IncludeMarkedAsDeleted { get; init; }
    public string? UserType { get; init; }
    public string? UserKey { get; init; }
    public int[]? UserIds { get; init; }

    public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey) => this with { UserType = userType, UserKey = userKey };

    public UserDatabaseQuery WithUserIds(params int[] userIds) => this with { UserIds = userIds };

    public UserDatabaseQuery WithUserId(int userId) => WithUserIds(userId);
}
