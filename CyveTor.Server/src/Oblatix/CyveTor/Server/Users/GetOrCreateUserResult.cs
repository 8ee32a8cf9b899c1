/*
 * The user that a sign-in found or made, and whether it was stored before.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public record GetOrCreateUserResult(ServerUser ServerUser, bool Existed);
