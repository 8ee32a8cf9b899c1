/*
 * One way a multi-method user signs in, with the secret of its open password link, if any.
 */
namespace Oblatix.CyveTor.Shared.Users;

public record UserAuthMethod(string MethodType, string? PasswordResetSecret);
