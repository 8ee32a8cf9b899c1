/*
 * Stand-in for the ConnectWise Manage SDK's connection settings. Only the base path is kept: the
 * in-memory server keeps one data set per base path, so two configurations with the same base
 * path see the same data.
 */
namespace Connectwise.Client;

public class Configuration
{
    public string BasePath { get; set; } = "";
}
