    /*
     * One worklog of an issue on a tracker server: its id, the issue's id, when the work started (as
     * the tracker writes it) and how long it took in seconds.
     */
    namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

    public record ServerWorklogDto(string Id, string IssueId, string Started, long TimeSpentSeconds);
