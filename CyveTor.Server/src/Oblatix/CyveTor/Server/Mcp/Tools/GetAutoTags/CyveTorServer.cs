/*
 * Exposes a user's auto tags as Model Context Protocol tools: listing them, fetching their format
 * documentation, exporting all their settings and deleting one. Every
 * tool follows the same path. The SDK binds the client's arguments into a server request record,
 * which builds the matching shared mediator request. IMcpMediator.SendAsync handles that request,
 * and a static factory copies the mediator response into a server response record that is returned
 * as structured content. The tool classes hold only the injected mediator, so no call depends on
 * another having run first.
 */
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Oblatix.CyveTor.Shared.Mcp.Tools.DeleteAutoTag;
using Oblatix.CyveTor.Shared.Mcp.Tools.ExportAutoTagSettings;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetAutoTags;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetAutoTagsDocs;
using ModelContextProtocol.Server;
namespace Oblatix.CyveTor.Server.Mcp.Tools.GetAutoTags
{
    /// <summary>
    /// Both parameters default to null, so a call with no arguments asks for every auto tag. The
    /// Description texts, including the OData examples, become the parameter help the client sees,
    /// so editing them changes what an assistant is likely to send.
    /// </summary>
    public record GetAutoTagsServerMcpRequest([Description("Optional auto tag ids.")] string[] AutoTagIds = null, [Description("OData $filter to apply to the auto tags; rules can't be filtered. Available fields: id, name, notes, isBillable, color, autoTagType, applyTo, applyToTheseAutoTags, isEnabled. Use case-insensitive filtering by default. Examples:\n- contains(tolower(name), 'marketing')\n- tolower(name) eq 'psy, marketing' and contains(tolower(notes), 'client a')\n- applyToTheseAutoTags/any(n: tolower(n) eq 'psy')")] string Filter = null)
    {
        /// <summary>
        /// Nothing here validates or parses the ids or the filter; both go to the mediator exactly
        /// as given.
        /// </summary>
        public GetAutoTagsForMcpRequest CreateMediatorRequest() => new GetAutoTagsForMcpRequest(AutoTagIds, Filter);
    }
}

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetAutoTags
{
    /// <summary>
    /// Because the tool sets UseStructuredContent, this record is also the structured output shape,
    /// so renaming its members changes the JSON the client receives.
    /// </summary>
    public record GetAutoTagsServerMcpResponse([Description("Result notes.")] string Notes = null, [Description("Matching auto tags.")] Oblatix.CyveTor.Shared.Mcp.Tools.AutoTagModel[] AutoTags = null)
    {
        /// <summary>
        /// Notes and the AutoTags array are copied straight across; both sides use the same
        /// AutoTagModel type, so no per-item mapping is needed.
        /// </summary>
        public static GetAutoTagsServerMcpResponse CreateFromMediatorResponse(GetAutoTagsForMcpResponse response) => new GetAutoTagsServerMcpResponse(response.Notes, response.AutoTags);
    }
}

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetAutoTags
{
    /// <summary>
    /// Marks the class so the SDK can discover its methods as tools.
    /// </summary>
    [McpServerToolType]
    public class GetAutoTagsServerMcpTool
    {
        /// <summary>
        /// The only state the tool holds, supplied through the constructor.
        /// </summary>
        private readonly IMcpMediator _mcpMediator;
        public GetAutoTagsServerMcpTool(IMcpMediator mcpMediator)
        {
            _mcpMediator = mcpMediator;
        }

        /// <summary>
        /// ReadOnly = true, Destructive = false and OpenWorld = false are annotations sent to
        /// clients, describing a call that changes nothing and reaches no outside systems.
        /// </summary>
        [McpServerTool(Title = "Get auto tags", UseStructuredContent = true, ReadOnly = true, Destructive = false, OpenWorld = false)]
        [Description("Returns the user's auto tags with their rules, filtered by auto tag ids, by an OData filter, or both; with no filter, all of them. The 'id' is the key for the save and delete auto tag tools. Before any action is taken, fetch the auto tags docs to better understand the auto tag structure.")]
        public async Task<GetAutoTagsServerMcpResponse> GetAutoTags(GetAutoTagsServerMcpRequest request, CancellationToken cancellationToken = default)
        {
            var mediatorRequest = request.CreateMediatorRequest();

            // The cancellation token is forwarded so the handler can observe a client's
            // cancellation.
            var response = await _mcpMediator.SendAsync(mediatorRequest, cancellationToken);

            return GetAutoTagsServerMcpResponse.CreateFromMediatorResponse(response);
        }
    }
}

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetAutoTagsDocs
{
    /// <summary>
    /// Has no members because the docs tool takes no arguments, but the tool method still needs an
    /// argument object to bind.
    /// </summary>
    public record GetAutoTagsDocsServerMcpRequest
    {
        public GetAutoTagsDocsForMcpRequest CreateMediatorRequest() => new GetAutoTagsDocsForMcpRequest();
    }
}

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetAutoTagsDocs
{
    public record GetAutoTagsDocsServerMcpResponse([Description("Result notes.")] string Notes = null, [Description("Markdown documentation describing the auto-tag settings JSON format.")] string Documentation = null)
    {
        public static GetAutoTagsDocsServerMcpResponse CreateFromMediatorResponse(GetAutoTagsDocsForMcpResponse response) => new GetAutoTagsDocsServerMcpResponse(response.Notes, response.Documentation);
    }
}

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetAutoTagsDocs
{
    [McpServerToolType]
    public class GetAutoTagsDocsServerMcpTool
    {
        private readonly IMcpMediator _mcpMediator;
        public GetAutoTagsDocsServerMcpTool(IMcpMediator mcpMediator)
        {
            _mcpMediator = mcpMediator;
        }

        [McpServerTool(Title = "Get auto tags docs", UseStructuredContent = true, ReadOnly = true, Destructive = false, OpenWorld = false)]
        [Description("Returns markdown documentation describing the auto-tag settings JSON format. Call this before constructing auto-tag JSON for the import auto tag settings or save auto tag tools.")]
        public async Task<GetAutoTagsDocsServerMcpResponse> GetAutoTagsDocs(GetAutoTagsDocsServerMcpRequest request, CancellationToken cancellationToken = default)
        {
            var mediatorRequest = request.CreateMediatorRequest();

            var response = await _mcpMediator.SendAsync(mediatorRequest, cancellationToken);

            return GetAutoTagsDocsServerMcpResponse.CreateFromMediatorResponse(response);
        }
    }
}

namespace Oblatix.CyveTor.Server.Mcp.Tools.ExportAutoTagSettings
{
    /// <summary>
    /// Empty for the same reason as the docs request: export takes no arguments.
    /// </summary>
    public record ExportAutoTagSettingsServerMcpRequest
    {
        public ExportAutoTagSettingsForMcpRequest CreateMediatorRequest() => new ExportAutoTagSettingsForMcpRequest();
    }
}

namespace Oblatix.CyveTor.Server.Mcp.Tools.ExportAutoTagSettings
{
    public record ExportAutoTagSettingsServerMcpResponse([Description("Result notes.")] string Notes = null, [Description("Auto tag settings as a JSON-serialized string. Null when the user has no auto tag timeline.")] string AutoTagSettings = null)
    {
        /// <summary>
        /// The mediator's AutoTagSettings is treated as a collection holding exactly one entry.
        /// When it is null, ?. yields a null string, matching the "no auto tag timeline"
        /// description. When it holds one entry, that entry's Settings string is returned. When it
        /// is empty or holds two or more entries, Single() throws InvalidOperationException.
        /// </summary>
        public static ExportAutoTagSettingsServerMcpResponse CreateFromMediatorResponse(ExportAutoTagSettingsForMcpResponse response) => new ExportAutoTagSettingsServerMcpResponse(response.Notes, response.AutoTagSettings?.Single().Settings);
    }
}

namespace Oblatix.CyveTor.Server.Mcp.Tools.ExportAutoTagSettings
{
    [McpServerToolType]
    public class ExportAutoTagSettingsServerMcpTool
    {
        private readonly IMcpMediator _mcpMediator;
        public ExportAutoTagSettingsServerMcpTool(IMcpMediator mcpMediator)
        {
            _mcpMediator = mcpMediator;
        }

        [McpServerTool(Title = "Export auto tag settings", UseStructuredContent = true, ReadOnly = true, Destructive = false, OpenWorld = false)]
        [Description("Returns auto tag settings for current user as a JSON-serialized string. Includes the user's auto tags, their rules, and global settings. To read single auto tags, use the get auto tags tool instead. Before any action is taken, fetch the auto tags docs to better understand the auto tag structure.")]
        public async Task<ExportAutoTagSettingsServerMcpResponse> ExportAutoTagSettings(ExportAutoTagSettingsServerMcpRequest request, CancellationToken cancellationToken = default)
        {
            var mediatorRequest = request.CreateMediatorRequest();

            // Unlike the filtered get tool, this returns everything the user has in a single
            // serialized string.
            var response = await _mcpMediator.SendAsync(mediatorRequest, cancellationToken);

            return ExportAutoTagSettingsServerMcpResponse.CreateFromMediatorResponse(response);
        }
    }
}

namespace Oblatix.CyveTor.Server.Mcp.Tools.DeleteAutoTag
{
    /// <summary>
    /// AutoTagId has no default, unlike the get request's parameters, so the client must always
    /// supply it.
    /// </summary>
    public record DeleteAutoTagServerMcpRequest([Description("Id of the auto tag to delete, as returned by the get auto tags tool.")] string AutoTagId)
    {
        /// <summary>
        /// Only builds the mediator request, passing the id through unchanged.
        /// </summary>
        public DeleteAutoTagForMcpRequest CreateMediatorRequest() => new DeleteAutoTagForMcpRequest(AutoTagId);
    }
}

namespace Oblatix.CyveTor.Server.Mcp.Tools.DeleteAutoTag
{
    [McpServerToolType]
    public class DeleteAutoTagServerMcpTool
    {
        private readonly IMcpMediator _mcpMediator;
        public DeleteAutoTagServerMcpTool(IMcpMediator mcpMediator)
        {
            _mcpMediator = mcpMediator;
        }

        [McpServerTool(Title = "Delete auto tag", ReadOnly = false, Destructive = true, OpenWorld = false)]
        [Description("Deletes one of the user's auto tags by its id and saves the user's auto tag settings. An unknown id answers as an error. Use the get auto tags tool to find the id.")]
        public async Task DeleteAutoTag(DeleteAutoTagServerMcpRequest request, CancellationToken cancellationToken = default)
        {
            var mediatorRequest = request.CreateMediatorRequest();

            await _mcpMediator.SendAsync(mediatorRequest, cancellationToken);
        }
    }
}
