/*
 * Hashes passwords as ASP.NET Core Identity does and checks them. A hash in the older Argon2 form
 * (as accounts are created with) still verifies, and asks to be rehashed.
 */
using Microsoft.AspNetCore.Identity;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

public class PasswordHasher
{
    private readonly PasswordHasher<ServerUser> _hasher = new();

    public string HashPassword(string password) => _hasher.HashPassword(null!, password);

    public PasswordVerificationResult VerifyHashedPassword(string hashedPassword, string providedPassword)
    {
        if (Argon2HashExtensions.IsArgon2Hash(hashedPassword))
        {
            return providedPassword.Argon2Verify(hashedPassword) ? PasswordVerificationResult.SuccessRehashNeeded : PasswordVerificationResult.Failed;
        }

        return _hasher.VerifyHashedPassword(null!, hashedPassword, providedPassword);
    }
}
