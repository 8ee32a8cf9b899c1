/*
 * Checks a user name and license key offline and turns them into LicenseDetails. ValidateLicense
 * reads a date from the settings snapshot and has FileLicenseProvider initialize for the fixed
 * product name and validate the key. It then parses the validated license's ProductName string
 * into a three-character code, an expiry date and an optional user count. A result is returned
 * only when the code matches a digit hash of the user name; otherwise the result is null.
 */
using System;
using Oblatix.CyveTor.Server.Licensing;

/// <summary>
/// License details factory with an offline, key-based verification
/// </summary>
internal class LicenseValidationService : ILicenseDetailsFactory
{
  private readonly FileLicenseProvider licenseProvider;
  private readonly Oblatix.CyveTor.Shared.AppSettings.GlobalAppSettings settings;
  private readonly string productName = "oblatix";

  public LicenseValidationService(
    FileLicenseProvider mtLicenseProvider,
    Oblatix.CyveTor.Shared.AppSettings.GlobalAppSettings settings)
  {
    licenseProvider = mtLicenseProvider;
    this.settings = settings;
  }

  public LicenseDetails ValidateLicense(string userName, string licenseKey)
  {
    // Any expiry date earlier than this configured date makes the first LicenseDetails argument
    // true.
    DateOnly DataProvider = Oblatix.CyveTor.Shared.AppSettings.GlobalAppSettingsSnapshotExtensions.Get<DateOnly>(settings.GetSnapshot(null, false), "LicenseVefitificationDataProvider");
    // InitializeAndValidate replaces the provider's static current request, which every caller of
    // the provider shares.
    ClientLicense clientLicense = licenseProvider.InitializeAndValidate(productName, licenseKey);
    if (clientLicense == null)
      return null;
    LicenseKeyData keyData = new LicenseKeyData(clientLicense.ProductName);
    // The digit hash is left-padded to three characters so that it can equal the fixed-width Code.
    bool flag = keyData.Code == CryptoHelper.HashToDigits(userName).PadLeft(3, (char)IntConstants.NextStateKey(21));
    if (!flag)
      return null;
    return new LicenseDetails(keyData.ExpiryDate < DataProvider, new DateOnly?(keyData.ExpiryDate), keyData.UserCount, LicenseKeyHashGenerator.GenerateHash(licenseKey));
  }

  /// <summary>
  /// Splits ProductName by position: characters 0–2 are the code and 3–5 are a day offset. A user
  /// count is read only when the string has one exact length.
  /// </summary>
  private class LicenseKeyData
  {
    public string Code { get; }

    public DateOnly ExpiryDate { get; }

    public int? UserCount { get; }

    public LicenseKeyData(string a)
    {
      Code = a.Substring(0, 3);
      // Strings shorter than six characters throw here.
      ExpiryDate = new DateOnly(IntConstants.NextStateKey(22), 1, 1).AddDays(DecodeDays(a.Substring(3, 3)));
      if (a.Length != IntConstants.NextStateKey(23))
        UserCount = null;
      else
        UserCount = DecodeUserCount(a.Substring(IntConstants.NextStateKey(24), IntConstants.NextStateKey(19)));
    }

    private static int DecodeDays(string a)
    {
      // Reads three decoded bytes as base-radix digits with the most significant first. Bytes b0,
      // b1 and b2 give b0·r² + b1·r + b2.
      byte[] numArray = Base32Decoder.Decode(a);
      int radix = IntConstants.NextStateKey(3);
      return numArray[0] * radix * radix + numArray[1] * radix + numArray[2];
    }

    private static int DecodeUserCount(string a)
    {
      byte[] numArray = Base32Decoder.Decode(a);
      int radix = IntConstants.NextStateKey(3);
      // This is the same scheme with four digits, so the value is b0·r³ + b1·r² + b2·r + b3.
      return numArray[0] * radix * radix * radix + numArray[1] * radix * radix + numArray[2] * radix + numArray[3];
    }
  }
}
