/*
 * Registers the licensing types with Autofac, one shared instance each. LicenseValidationService
 * therefore receives the single FileLicenseProvider, and it is exposed only as
 * ILicenseDetailsFactory.
 */
using Autofac;

/// <summary>
/// Autofac module for CyveTor license management
/// </summary>
internal class LicensingModule : Autofac.Module
{
  protected override void Load(ContainerBuilder builder)
  {
    builder.RegisterType<FileLicenseProvider>().SingleInstance();
    builder.RegisterType<LicenseValidationService>().As<ILicenseDetailsFactory>().SingleInstance();
    builder.RegisterType<LicenseProvider2>().SingleInstance();
    builder.RegisterType<LicenseWriter>().SingleInstance();
  }
}
