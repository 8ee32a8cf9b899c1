/*
 * Registers ASP.NET Core data protection under a fixed application name, handing key XML
 * unencrypted per key to a repository resolved from the Autofac container at registration time.
 */
using Autofac;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.XmlEncryption;

internal static class DataProtectionRegistration
{
  public static void AddCyveTorDataProtection(this IServiceCollection services, IContainer container)
  {
    services.AddDataProtection()
      .SetApplicationName("cyvetor.server")
      .AddKeyManagementOptions(
        options =>
        {
          options.XmlEncryptor = new NullXmlEncryptor();

          // The repository is resolved once here, so every key read and write goes through this
          // single instance.
          options.XmlRepository = container.Resolve<GlobalSettingsXmlRepository>();
        });
  }
}
