/*
 * A user of the server as stored in the users table: how the user signs in (type and key), the
 * names shown, the secrets kept encrypted or hashed, and the flags for archived, deleted and
 * admin accounts. Changes are made on copies, so a stored user is never changed in place.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatix.CyveTor.Shared.Users;

public record ServerUser
{
    public int Id { get; init; }

    /// <summary>
    /// The same number as Id, read under this name by most callers.
    /// </summary>
    [NotMapped]
    public int UserId => Id;

    public string UserType { get; init; } = "";
    public string UserKey { get; init; } = "";
    public string? Username { get; init; }
    public string? DisplayName { get; init; }
    public string? Email { get; init; }

    /// <summary>
    /// The password hash.
    /// </summary>
    public string? Password { get; init; }

    /// <summary>
    /// The bearer token, encrypted with TripleDesCipher.
    /// </summary>
    public string? Token { get; init; }

    public string? CookieSecret { get; init; }
    public string? LockSecret { get; init; }
    public bool IsAdmin { get; init; }
    public bool Archived { get; init; }
    public bool Deleted { get; init; }
    public DateTime UpdatedUtcTime { get; init; }
}
