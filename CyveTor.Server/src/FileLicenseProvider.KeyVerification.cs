/*
 * The key verification and key making of the license provider. The hidden material that they work
 * with is not part of this source, so verification refuses every key (gives no license) and key
 * making throws.
 */
using System;
using System.ComponentModel;

internal partial class FileLicenseProvider
{
  private ClientLicense __n41ada064598cacdc267014e0(string licenseKey, LicenseUsageMode usageMode, bool designTime, ref string username)
  {
    return null;
  }

  private ClientLicense __n41ada064598cacdc267014e0(string licenseKey, LicenseContext context, Type type)
  {
    return null;
  }

  private static byte[] zmg(string privateKey, int keyLength)
  {
    throw new NotSupportedException("License key making is not part of this source.");
  }

  private static string zmj(AutoTagSettings productContext, byte[] rsaKey, byte[] data, int days)
  {
    throw new NotSupportedException("License key making is not part of this source.");
  }
}
