/*
 * A user of the server as stored in the users table: how the user signs in (type and key), the
 * names shown, the secrets kept encrypted or hashed, and the flags for archived, deleted and
 * admin accounts. Changes are made on copies, so a stored user is never changed in place.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Cryptography;
using System.Text;
using Oblatix.CyveTor.Shared.Licences;

namespace Oblatix.CyveTor.Shared.Users;

public record ServerUser
{
    public int Id { get; init; }

    /// <summary>
    /// The same number as Id, read under this name by most callers.
    /// </summary>
    [NotMapped]
    public int UserId => Id;

    /// <summary>
    /// The same number as Id, read under this name by the directory jobs.
    /// </summary>
    [NotMapped]
    public int InternalId => Id;

    public string UserType { get; init; } = "";
    public string UserKey { get; init; } = "";
    public string? Username { get; init; }
    public string? DisplayName { get; init; }

    /// <summary>
    /// The same text as DisplayName.
    /// </summary>
    [NotMapped]
    public string? Name => DisplayName;

    public string? Email { get; init; }

    /// <summary>
    /// The sign-in method that supplies the e-mail address, if one does.
    /// </summary>
    public string? EmailSource { get; init; }

    /// <summary>
    /// The password hash.
    /// </summary>
    public string? Password { get; init; }

    /// <summary>
    /// The version of the form that the first password hash was made in.
    /// </summary>
    public int PasswordHashVersion { get; init; }

    /// <summary>
    /// The bearer token, encrypted with TripleDesCipher.
    /// </summary>
    public string? Token { get; init; }

    public string? CookieSecret { get; init; }
    public string? LockSecret { get; init; }

    /// <summary>
    /// The secret of an open password reset, encrypted with TripleDesCipher, and when it was made.
    /// </summary>
    public string? PasswordResetSecret { get; init; }
    public DateTime? PasswordResetDate { get; init; }

    public IReadOnlyList<UserAuthMethod>? AuthMethods { get; init; }
    public int? PrimaryTeamId { get; init; }
    public string? MailError { get; init; }

    /// <summary>
    /// The licence the user was counted under, and why the licence no longer covers the user.
    /// </summary>
    public string? Authenticity { get; init; }
    public LicenceError? LicenceError { get; set; }

    /// <summary>
    /// The directory's view: the domain and name the user had before, a fingerprint of the
    /// details, and whether the directory still knows the user.
    /// </summary>
    public string? PriorDomain { get; init; }
    public string? PriorUsername { get; init; }
    public string? Fingerprint { get; init; }
    public bool MissingInDirectory { get; init; }

    public bool IsAdmin { get; init; }
    public bool Archived { get; init; }
    public bool Deleted { get; init; }
    public DateTime UpdatedUtcTime { get; init; }

    public static ServerUser CreateNew(string userType, string userKey, string username, string? displayName,
        string? email = null, string? token = null, string? cookieSecret = null, string? lockSecret = null,
        string? password = null, int passwordHashVersion = 0, string? passwordResetSecret = null)
        => new()
        {
            UserType = userType, UserKey = userKey, Username = username, DisplayName = displayName, Email = email,
            Token = token, CookieSecret = cookieSecret, LockSecret = lockSecret, Password = password,
            PasswordHashVersion = passwordHashVersion, PasswordResetSecret = passwordResetSecret,
        };

    public ServerUser Update(string username, string? displayName, string userKey) => Update(username, displayName, userKey, Email);

    public ServerUser Update(string username, string? displayName, string userKey, string? email)
        => this with { Username = username, DisplayName = displayName, UserKey = userKey, Email = email };

    public ServerUser WithUsername(string username) => this with { Username = username };

    public ServerUser Archive() => this with { Archived = true };

    public ServerUser Delete() => this with { Deleted = true };

    public ServerUser Lock(string lockSecret) => this with { LockSecret = lockSecret };

    public ServerUser Unlock(string password, string token, string cookieSecret)
        => this with { LockSecret = null, Password = password, Token = token, CookieSecret = cookieSecret };

    public ServerUser ForgetPassword(string passwordResetSecret, DateTime passwordResetDate)
        => this with { PasswordResetSecret = passwordResetSecret, PasswordResetDate = passwordResetDate };

    public ServerUser RemoveResetPassword() => this with { PasswordResetSecret = null, PasswordResetDate = null };

    public ServerUser ResetPassword(string password, string token, string cookieSecret)
        => RemoveResetPassword() with { Password = password, Token = token, CookieSecret = cookieSecret };

    /// <summary>
    /// The same change as ResetPassword, made without a reset secret.
    /// </summary>
    public ServerUser ResetPasswordHard(string password, string token, string cookieSecret) => ResetPassword(password, token, cookieSecret);

    public ServerUser SetPrimaryTeamId(int? primaryTeamId) => this with { PrimaryTeamId = primaryTeamId };

    public ServerUser SetMailError(string? mailError) => this with { MailError = mailError };

    public bool EqualUsername(ServerUser other) => string.Equals(Username, other.Username, StringComparison.OrdinalIgnoreCase);

    public bool EqualDetails(UserDetails details) => DisplayName == details.Name && Email == details.Email;

    public ServerUser WithUpdatedDetails(UserDetails details)
        => this with { DisplayName = details.Name ?? DisplayName, Email = details.Email ?? Email };

    public ServerUser WithUpdatedFingerprint()
        => this with { Fingerprint = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{UserType}\n{UserKey}\n{Username}\n{DisplayName}\n{Email}"))) };

    public ServerUser WithMissingInDirectory() => this with { MissingInDirectory = true };

    public ServerUser WithPresentInDirectory() => this with { MissingInDirectory = false };
}
