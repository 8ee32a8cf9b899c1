/*
 * Whether a stored licence key holds a licence, or none (the trial).
 */
internal enum LicenseStatus
{
    None,
    Licensed
}
