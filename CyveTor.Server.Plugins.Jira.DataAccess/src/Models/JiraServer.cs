    /*
     * Request and response shapes for a JQL issue search and for a worklog list.
     */
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

    /// <summary>
    /// JsonPropertyName fixes the camelCase wire names whatever naming policy is set; StartAt and
    /// MaxResults choose which page of results to request.
    /// </summary>
    public record JiraServerJqlRequest(
        [property: JsonPropertyName("startAt")]
        int StartAt,
        [property: JsonPropertyName("maxResults")]
        int MaxResults,
        [property: JsonPropertyName("jql")]
        string Jql,
        [property: JsonPropertyName("fields")]
        string[] Fields
    );

    /// <summary>
    /// Repeats the request's paging fields; Issues holds one page of matching issues.
    /// </summary>
    public record JiraServerJqlResponse(int StartAt, int MaxResults, int Total, List<IssueDto> Issues);

    public record JiraServerWorklogsResponse(ServerWorklogDto[] Worklogs);
