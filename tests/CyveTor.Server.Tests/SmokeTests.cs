namespace CyveTor.Server.Tests;

public class SmokeTests
{
    [Fact]
    public void ServerAssemblyLoads() => Assert.NotNull(typeof(Program).Assembly);
}
