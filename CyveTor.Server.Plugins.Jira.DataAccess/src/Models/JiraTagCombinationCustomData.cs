    /*
     * Per-tag issue data: an issue Id and its assignee's account id.
     */
    namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

    public record JiraTagCombinationCustomData(string Id, string AssigneeAccountId);
