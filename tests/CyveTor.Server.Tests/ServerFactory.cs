using System.Net.Http.Headers;
using System.Security.Cryptography;
using Autofac;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace CyveTor.Server.Tests;

/// <summary>
/// The real program, started in-process on a fresh data folder of its own. TripleDesCipher's key is
/// process-wide, so every server of the test run gets the same key file.
/// </summary>
public class ServerFactory : WebApplicationFactory<Program>
{
    private static readonly string[] KeyFile = CreateKeyFile();

    public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "cyvetor-tests", Guid.NewGuid().ToString("N"));

    public Dictionary<string, string> Settings { get; } = new()
    {
        ["Owner:Username"] = "owner",
        ["Owner:Email"] = "owner@example.com",
        ["Owner:Password"] = "owner-password",
    };

    /// <summary>
    /// The program's own container, through which the jobs are resolved as the program joins them.
    /// </summary>
    public ILifetimeScope Container => Services.GetRequiredService<ILifetimeScope>();

    private static string[] CreateKeyFile()
    {
        using var tripleDes = TripleDES.Create();
        return [Convert.ToBase64String(tripleDes.Key), Convert.ToBase64String(tripleDes.IV)];
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        Directory.CreateDirectory(DataFolder);
        File.WriteAllLines(Path.Combine(DataFolder, "tripledes.key"), KeyFile);
        builder.UseSetting("DataFolder", DataFolder);
        foreach (var (key, value) in Settings)
        {
            builder.UseSetting(key, value);
        }
    }

    public HttpClient CreateClient(string? token)
    {
        var client = CreateClient();
        client.DefaultRequestHeaders.Authorization = token == null ? null : new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        try { Directory.Delete(DataFolder, true); } catch (IOException) { }
    }
}
