/*
 * The plug-ins' tag combination lists store, a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;

public class TagCombinationListDatabase;
