    /*
     * Tracker user profile: display name, email address, tracker user id and time zone.
     */
    namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

    public record JiraUser(
        string DisplayName,
        string EmailAddress,
        string JiraUserId,
        string TimeZone);
