using System.Net.Http.Headers;
using Autofac;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace CyveTor.Server.Tests;

/// <summary>
/// The real program, started in-process on a fresh data folder of its own.
/// </summary>
public class ServerFactory : WebApplicationFactory<Program>
{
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

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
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
