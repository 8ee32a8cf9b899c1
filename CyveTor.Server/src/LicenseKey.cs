/*
 * Represents a stored license key as a status plus an optional product code and serial number, and
 * converts it from and to a single string.
 */
using System;

internal record LicenseKey(LicenseStatus Status, string ProductCode, string SerialNumber)
{
    /// <summary>
    /// Overrides the positional property so the stored value is trimmed, turning " ABC " into
    /// "ABC"; null stays null.
    /// </summary>
    public string ProductCode { get; } = ProductCode != null ? ProductCode.Trim() : null;

    public string SerialNumber { get; } = SerialNumber != null ? SerialNumber.Trim() : null;

    public static LicenseKey Create(string productCode, string serialNumber)
    {
        return new LicenseKey(LicenseStatus.Licensed, productCode, serialNumber);
    }

    public string ToKeyString()
    {
        if (Status == LicenseStatus.None)
        {
            return StringConstants.afjo(16608);
        }

        // A licensed key missing either part formats as an empty string rather than as half a key.
        if (Status == LicenseStatus.Licensed && !string.IsNullOrEmpty(ProductCode) && !string.IsNullOrEmpty(SerialNumber))
        {
            return ProductCode + StringConstants.afjo(16618) + SerialNumber;
        }

        return string.Empty;
    }

    public static LicenseKey Parse(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return null;
        }

        if (key == StringConstants.afjo(16616))
        {
            return new LicenseKey(LicenseStatus.None, null, null);
        }

        // Only the first two parts are used, as product code and serial number; any further parts
        // are ignored.
        var parts = key.Split(StringConstants.afjo(16530), StringSplitOptions.None);
        return new LicenseKey(LicenseStatus.Licensed, parts[0], parts[1]);
    }

    public static readonly LicenseKey Empty = new LicenseKey(LicenseStatus.None, null, null);
}
