/*
 * Groups unrelated small checks. The Jira request and response records must serialize to and from
 * the Jira JSON field names. The multi-method scope handler must grant its requirement only on an
 * exact scope match. The Windows account helpers must read a disabled flag and an expiry time from
 * raw directory values.
 */
using System.Security.Claims;
using System.Text.Json;
using CyveTor.Server.Plugins.Jira.DataAccess.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.Authentication.MultiMethod;
using Oblatix.CyveTor.Server.Users;
using OpenIddict.Abstractions;

namespace CyveTor.Server.Tests.SmallParts;

public class OtherSmallPartsTests
{
    [Fact]
    public void JiraShapesUseTheWireNames()
    {
        // Serialized with default options, so the camel-case names and this field order must come
        // from the record itself, since the whole string is compared.
        Assert.Equal("""{"startAt":0,"maxResults":50,"jql":"project = A","fields":["summary"]}""",
            JsonSerializer.Serialize(new JiraServerJqlRequest(0, 50, "project = A", ["summary"])));

        var search = JsonSerializer.Deserialize<JiraServerJqlResponse>(
            """{"startAt":0,"maxResults":50,"total":1,"issues":[{"id":"10001","key":"A-1","fields":{}}]}""", JsonSerializerOptions.Web);
        Assert.Equal(new IssueDto("10001", "A-1"), Assert.Single(search.Issues));

        var worklogs = JsonSerializer.Deserialize<JiraServerWorklogsResponse>(
            """{"worklogs":[{"id":"7","issueId":"10001","started":"2024-03-04T09:00:00.000+0000","timeSpentSeconds":3600}]}""", JsonSerializerOptions.Web);
        Assert.Equal(new ServerWorklogDto("7", "10001", "2024-03-04T09:00:00.000+0000", 3600), Assert.Single(worklogs.Worklogs));
    }

    [Theory]
    [InlineData("api", true)]
    [InlineData("other", false)]
    [InlineData("API", false)]
    public async Task ScopeRequirement(string heldScope, bool met)
    {
        // A bare container with only authorization and this handler, so the result depends on the
        // handler alone.
        var services = new ServiceCollection().AddLogging().AddAuthorization()
            .AddSingleton<IAuthorizationHandler, MultiMethodScopeAuthorizationHandler>().BuildServiceProvider();
        // OpenIddict's SetScopes adds the scope claim to an identity authenticated with the Bearer
        // type.
        var user = new ClaimsPrincipal(new ClaimsIdentity("Bearer")).SetScopes(heldScope);
        var result = await services.GetRequiredService<IAuthorizationService>()
            .AuthorizeAsync(user, null, new MultiMethodScopeRequirement("api"));
        Assert.Equal(met, result.Succeeded);
    }

    [Theory]
    [InlineData(514, true)]
    [InlineData(512, false)]
    [InlineData(null, null)]
    public void WindowsAccountDisabledFlag(int? flags, bool? disabled) =>
        Assert.Equal(disabled, WindowsAccountStatus.IsDisabled(flags));

    [Theory]
    [InlineData(0L, null)]
    [InlineData(long.MaxValue, null)]
    [InlineData(133539840000000000L, "2024-03-04T00:00:00")]
    public void WindowsAccountExpiry(long fileTime, string? expected) =>
        Assert.Equal(expected is null ? null : DateTime.Parse(expected), WindowsAccountStatus.GetExpiresUtcTime(fileTime));
}
