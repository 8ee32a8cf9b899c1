/*
 * An installed licence: its stored key and the details that validating the key gave, with the
 * permissions those details grant.
 */
internal record LicenseInfo(LicenseKey License, LicenseDetails LicenseTrial)
{
    /// <summary>
    /// What the free marker stands for, written without the hidden material: no key and no
    /// details, so no user count is granted.
    /// </summary>
    public static readonly LicenseInfo vnu = new(LicenseKey.Empty, new LicenseDetails(false, null, null, null));

    public LicensePermissions Permissions => new(LicenseTrial.MaxCount);

    public record LicensePermissions(int? UsersCount);
}
