/*
 * The folder of a user's timelines kept as JSON files: timelines/<user id> in the data folder.
 */
using Microsoft.Extensions.Configuration;

namespace Oblatix.CyveTor.Server.Timelines;

public static class JsonTimelineSource
{
    public static Task DeleteDirectoryAsync(IConfiguration configuration, int userId)
    {
        var directory = Path.Combine(configuration["DataFolder"]!, "timelines", userId.ToString());
        if (Directory.Exists(directory))
        {
            Directory.Delete(directory, true);
        }

        return Task.CompletedTask;
    }
}
