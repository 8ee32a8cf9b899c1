/*
 * Reads Windows account attributes: a disable bit from user flags and an expiry file time as UTC.
 */
using System;

namespace Oblatix.CyveTor.Server.Users;

public static class WindowsAccountStatus
{
    private const int UserFlagAccountDisable = 2;

    public static bool? IsDisabled(object? flags) =>
        flags is null ? null : (Convert.ToInt32(flags) & UserFlagAccountDisable) != 0;

    public static DateTime? GetExpiresUtcTime(long fileTime) =>
        fileTime > 0 && fileTime <= LatestFileTime ? DateTime.FromFileTimeUtc(fileTime) : null;

    private static readonly long LatestFileTime = DateTime.MaxValue.ToFileTimeUtc();
}
