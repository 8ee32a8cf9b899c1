/*
 * A Windows account as the directory gave it: its security id (the user key), account name, and
 * the display name and e-mail address read with it.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public record WindowsUser(string Key, string Username, string? Name, string? Email) : IUserSource
{
    public string UserType => "Windows";
    public string UserKey => Key;

    public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
        => Task.FromResult<UserDetails?>(new UserDetails(Name, Email));
}
