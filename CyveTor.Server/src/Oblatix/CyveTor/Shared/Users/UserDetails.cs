/*
 * A user's name and e-mail address as the user's source (a directory, an account) tells them.
 */
namespace Oblatix.CyveTor.Shared.Users;

public record UserDetails(string? Name, string? Email);
