/*
 * Thrown when a user that a job names is not stored or can't be had; the server answers 404.
 */
namespace Oblatix.CyveTor.Shared.Users;

public class UserNotFoundException() : NotFoundException("The user could not be found.");
