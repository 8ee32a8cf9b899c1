    /*
     * One issue of a JQL search result: its id and key.
     */
    namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

    public record IssueDto(string Id, string Key);
