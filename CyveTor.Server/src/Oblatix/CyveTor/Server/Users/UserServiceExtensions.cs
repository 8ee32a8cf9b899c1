/*
 * Offers a single-user form of the batch allowed-operations lookup by wrapping the user in a
 * one-element array and unwrapping the sole result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
    public static class UserServiceExtensions
    {
        public static async Task<IReadOnlySet<ServerUserOperation>> GetAllowedOperationsAsync(this IUserService userService, ServerUser user, int currentUserId, CancellationToken cancellationToken = default)
        {
            var allowedOperations = await userService.GetAllowedOperationsAsync(new[] { user }, currentUserId, cancellationToken).ConfigureAwait(false);
            // Single throws unless the batch returns exactly one entry, so a missing or extra
            // result surfaces as an exception.
            return allowedOperations.Single().Value;
        }
    }
}
