/*
 * Gives the plug-ins' services; a collaborator of UserService. Nothing in the server calls a member of it.
 */
namespace Oblatix.CyveTor.Shared.Plugins;

public class PluginServiceProvider : IPluginServiceProvider;
