/*
 * A server account of its own (type CyveTor) as a request names it: the username, which is also
 * the account's key in lower case, and the secrets the request brings.
 */
using System.Net.Mail;

namespace Oblatix.CyveTor.Shared.Users;

public class CyveTorUser(
    string username,
    string? displayName = null,
    string? password = null,
    string? token = null,
    string? cookieSecret = null,
    string? lockSecret = null,
    string? passwordResetSecret = null) : IUserSource
{
    public string UserType => "CyveTor";
    public string UserKey => CreateUserKey(Username);
    public string Username { get; } = username;
    public string? DisplayName { get; } = displayName;

    /// <summary>
    /// The account's e-mail address; without one, the username stands for it.
    /// </summary>
    public string? Email { get; init; }

    public string? Password { get; } = password;
    public string? Token { get; } = token;
    public string? CookieSecret { get; } = cookieSecret;
    public string? LockSecret { get; } = lockSecret;
    public string? PasswordResetSecret { get; } = passwordResetSecret;
    public DateTime? PasswordResetDate { get; init; }

    public static string CreateUserKey(string username) => username.ToLower();

    public bool ValidateEmail() => MailAddress.TryCreate(Email ?? Username, out _);

    public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
        => Task.FromResult<UserDetails?>(new UserDetails(DisplayName, Email));
}
