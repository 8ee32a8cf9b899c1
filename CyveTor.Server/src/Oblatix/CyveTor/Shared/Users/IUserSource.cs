/*
 * Where a user signs in from: the user's type and key, name, and the details the source has.
 */
namespace Oblatix.CyveTor.Shared.Users;

public interface IUserSource
{
    string UserType { get; }
    string UserKey { get; }
    string? Username { get; }

    Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken);
}
