/*
 * Checks a licence name and key and gives the licence's details, or null for a key that is not
 * accepted.
 */
internal interface ILicenseDetailsFactory
{
    LicenseDetails ValidateLicense(string userName, string licenseKey);
}
