    /*
     * Linked tracker user's profile, with its refresh token held in the same record.
     */
    namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

    public record JiraUserDocument(
        string DisplayName,
        string EmailAddress,
        string AccountId,
        string RefreshToken);
