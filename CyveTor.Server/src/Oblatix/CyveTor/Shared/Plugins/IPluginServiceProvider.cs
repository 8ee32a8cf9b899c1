/*
 * Gives the plug-ins' services, a collaborator of UserService.
 */
namespace Oblatix.CyveTor.Shared.Plugins;

public interface IPluginServiceProvider;
