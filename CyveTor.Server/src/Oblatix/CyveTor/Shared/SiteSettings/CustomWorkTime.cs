/*
 * A custom work time of one user, kept in the work time settings.
 */
using Oblatix.CyveTor.Shared.ServerUsers;

namespace Oblatix.CyveTor.Shared.SiteSettings;

public record CustomWorkTime(UserKey UserKey);
