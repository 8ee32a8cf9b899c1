/*
 * Reads and writes server users.
 */
namespace Oblatix.CyveTor.Shared.Users;

public interface IUserDatabase
{
    Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken = default);

    /// <summary>
    /// Every user that is not deleted, archived ones included.
    /// </summary>
    Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts a user with no id, updates one with an id, and returns it as stored.
    /// </summary>
    Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Opens a connection that the reads and writes of this flow go through until it is disposed.
    /// </summary>
    UserDatabaseConnection OpenConnection();

    /// <summary>
    /// The same as GetAllUsersAsync.
    /// </summary>
    Task<ServerUser[]> GetAllAsync() => GetAllUsersAsync();

    /// <summary>
    /// Saves a stored user; the change id names the change and is not kept.
    /// </summary>
    Task UpdateAsync(Guid changeId, ServerUser user) => SaveAsync(user);
}
