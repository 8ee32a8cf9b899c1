/*
 * Starts the program through ServerFactory and checks what start leaves behind. That is the data
 * protection keys in global settings under "keys.dataProtection", encrypted with TripleDesCipher,
 * and the database file in the data folder. It also covers one owner user who is an admin and not
 * archived, and a 401 for a call with no token.
 */
using System.Net;
using Autofac;
using Microsoft.AspNetCore.DataProtection;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests.Core;

public class StartTests
{
    [Fact]
    public void DataProtectionKeysAreKeptEncryptedInTheGlobalSettings()
    {
        using var server = new ServerFactory();
        var protector = server.Services.GetRequiredService<IDataProtectionProvider>().CreateProtector("test");

        Assert.Equal("secret", protector.Unprotect(protector.Protect("secret")));
        var stored = server.Services.GetRequiredService<GlobalAppSettings>().GetSnapshotForGlobalScope().Get<string>("keys.dataProtection");
        // The stored value shows no key XML until it is decrypted.
        Assert.DoesNotContain("<key", stored);
        Assert.Contains("<key", TripleDesCipher.DecryptText(stored!));
        Assert.True(File.Exists(Path.Combine(server.DataFolder, "cyvetor.db")));
    }

    [Fact]
    public async Task StartMakesTheOwnerAdminAndRefusesCallsWithoutToken()
    {
        using var server = new ServerFactory();
        var owner = Assert.Single(await server.Container.Resolve<IUserDatabase>().GetAllUsersAsync());
        Assert.Equal(("owner", "owner@example.com", true, false), (owner.Username, owner.Email, owner.IsAdmin, owner.Archived));
        Assert.Equal(HttpStatusCode.Unauthorized, (await server.CreateClient(token: null).GetAsync("/ui-api/mytimelines")).StatusCode);
    }
}
