    /*
     * Generic paged envelope: one page of Values, its paging position, total count and last-page
     * flag.
     */
    namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

    public record JiraResponse<T> (string Self, string NextPage, int MaxResult, int StartAt, int Total, bool IsLast, T[] Values);
