/*
 * Reads the signed-in user's auto tags from the settings JSON of the user's auto tag timeline and
 * keeps those with the asked ids and those that the OData $filter matches (applied in memory; the
 * rules are left out of the filterable model). A filter that can't be parsed is a tool error.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.EntityFrameworkCore;
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;
using Microsoft.OData.UriParser;
using ModelContextProtocol;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetAutoTags;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetAutoTags;

public class GetAutoTagsForMcpRequestHandler(IDbContextFactory<ServerDbContext> dbContextFactory, IUserAccessor userAccessor) : IMcpRequestHandler<GetAutoTagsForMcpRequest, GetAutoTagsForMcpResponse>
{
    /// <summary>
    /// The EDM model is built once and then shared by every call and every instance of the handler.
    /// </summary>
    private static readonly IEdmModel EdmModel = CreateEdmModel();

    public async Task<GetAutoTagsForMcpResponse> HandleAsync(GetAutoTagsForMcpRequest request, CancellationToken cancellationToken)
    {
        await using var db = await dbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var userId = userAccessor.User.Id;
        // SingleOrDefault gives null when the user has no auto tag timeline, and it throws when
        // the user has more than one.
        var settings = await db.Timelines.Where(t => t.UserId == userId && t.Type == nameof(TimelineType.AutoTag)).Select(t => t.Settings).SingleOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        // Missing settings, a missing "autoTags" property and a JSON null all end as an empty
        // array. The web serializer options match property names such as "id" to the model's
        // properties.
        var autoTags = (settings == null ? null : JsonNode.Parse(settings)?["autoTags"]?.Deserialize<AutoTagModel[]>(JsonSerializerOptions.Web)) ?? [];

        // The id list is applied first and the OData filter then narrows what is left, so a tag
        // must pass both to be returned.
        if (request.AutoTagIds != null)
        {
            autoTags = autoTags.Where(a => request.AutoTagIds.Contains(a.Id)).ToArray();
        }

        // A null, empty or whitespace-only filter means no filtering.
        if (!string.IsNullOrWhiteSpace(request.Filter))
        {
            autoTags = ApplyFilter(autoTags, request.Filter);
        }

        return new GetAutoTagsForMcpResponse(null, autoTags);
    }

    private static AutoTagModel[] ApplyFilter(AutoTagModel[] autoTags, string filter)
    {
        var entitySet = EdmModel.EntityContainer.FindEntitySet("AutoTags");
        // The parser is given the text as the $filter query option over the AutoTags entity set.
        // Property names in the filter must be in lower camel case, as the model declares them.
        var parser = new ODataQueryOptionParser(EdmModel, entitySet.EntityType, entitySet, new Dictionary<string, string> { ["$filter"] = filter });
        var filterOption = new FilterQueryOption(filter, new ODataQueryContext(EdmModel, typeof(AutoTagModel), null), parser);
        try
        {
            // With null propagation on, a null value met along a property path gives null instead
            // of throwing inside the in-memory query. Parse errors raised here become an
            // McpException, which answers as a tool error.
            return filterOption.ApplyTo(autoTags.AsQueryable(), new ODataQuerySettings { HandleNullPropagation = HandleNullPropagationOption.True }).Cast<AutoTagModel>().ToArray();
        }
        catch (ODataException e)
        {
            throw new McpException($"The filter can't be applied: {e.Message}", e);
        }
    }

    private static IEdmModel CreateEdmModel()
    {
        var builder = new ODataConventionModelBuilder();
        // Rules is left out of the model, so a filter that names it fails as an unknown property
        // and ends as a tool error.
        builder.EntitySet<AutoTagModel>("AutoTags").EntityType.Ignore(a => a.Rules);
        builder.EnableLowerCamelCase();
        return builder.GetEdmModel();
    }
}
