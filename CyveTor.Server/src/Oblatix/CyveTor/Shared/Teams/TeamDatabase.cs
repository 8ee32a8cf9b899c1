/*
 * The teams store, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Shared.Teams;

public class TeamDatabase;
