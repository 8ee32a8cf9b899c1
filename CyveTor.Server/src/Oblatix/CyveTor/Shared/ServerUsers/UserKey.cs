/*
 * Names a user by id in settings values.
 */
namespace Oblatix.CyveTor.Shared.ServerUsers;

public record UserKey(int Value);
