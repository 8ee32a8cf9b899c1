/*
 * Registers MyTimelinesControllerService with Autofac as one instance per lifetime scope, so
 * resolutions within a scope share it.
 */
using Autofac;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

public class MyTimelinesModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<MyTimelinesControllerService>().InstancePerLifetimeScope();
    }
}
