using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;

/// <summary>
/// License provider that validates and manages licenses stored as license files
/// </summary>
internal partial class FileLicenseProvider : LicenseProvider
{
  private readonly ILogger logger;
  private const string KeyAlphabet = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";
  private static byte[] desKey;
  private static byte[] desIV;
  private static AutoTagSettings currentRequest;

  public FileLicenseProvider(ILoggerFactory loggerFactory) => logger = loggerFactory.CreateLogger("oblatix");

  /// <summary>
  /// Configures the current request for this license provider
  /// </summary>
  /// <param name="p"></param>
  public static void InitializeRequest(string p)
  {
    var productContext = new AutoTagSettings();
    productContext.__neac246d156cce3167223053c(p);
    currentRequest = productContext;
  }

  public static AutoTagSettings CurrentRequest
  {
    get => currentRequest;
    set => currentRequest = value;
  }

  /// <summary>
  /// Create a new license key from the provided username
  /// </summary>
  /// <param name="productContext">Product-specific cryptography information</param>
  /// <param name="username">Username to be encoded in the license</param>
  /// <param name="days">Number of days</param>
  /// <returns>New license key</returns>
  public virtual string EncryptPayload(AutoTagSettings productContext, string username, int days)
  {
    if (productContext == null)
    {
      throw new ArgumentNullException(nameof(productContext));
    }
    if (productContext.Description == null)
    {
      throw new InvalidOperationException("No PrivateKey in productContext");
    }

    if (username == null)
    {
      username = "";
    }

    var rsaKey = zmg(productContext.Description, productContext.Limit);
    var data = System.Text.Encoding.UTF8.GetBytes(username);

    return zmj(productContext, rsaKey, data, days);
  }

  /// <summary>
  /// Read the user name encoded in a license key
  /// </summary>
  /// <param name="publicKey">License key to read</param>
  /// <returns></returns>
  public virtual string LoadLicense(string publicKey)
  {
    var username = (string)null;
    __n41ada064598cacdc267014e0(publicKey, LicenseUsageMode.Designtime, true, ref username);
    return username;
  }

  /// <summary>
  /// Write to LicenseManager's storage location
  /// </summary>
  /// <param name="type"></param>
  /// <param name="license"></param>
  /// <exception cref="ArgumentNullException"></exception>
  public virtual void SaveLicenseForType(Type type, ClientLicense license)
  {
    if (license == null)
    {
      throw new ArgumentNullException(nameof(license));
    }
    WriteLicenseFile(GetLicenseFileName(LicenseManager.CurrentContext, type), license.LicenseKey);
  }

  public virtual ClientLicense LoadLicenseForType(Type type, string publicKey)
  {
    var licenseKey = ValidateLicenseKey(publicKey);
    if (licenseKey != null)
    {
      SaveLicenseForType(type, licenseKey);
    }
    return licenseKey;
  }

  /// <summary>
  /// Write to the licence storage location
  /// </summary>
  /// <param name="fileName"></param>
  /// <param name="license"></param>
  public virtual void SaveLicenseToFile(string fileName, ClientLicense license)
  {
    if (license == null)
    {
      throw new ArgumentNullException(nameof(license));
    }
    var licenseFolderPath = GetLicenseDirectory(LicenseManager.CurrentContext, null);
    var name4 = Path.Combine(licenseFolderPath, fileName);
    WriteLicenseFile(name4, license.LicenseKey);
  }

  public virtual ClientLicense LoadLicenseFromFile(string fileName, string publicKey)
  {
    var licenseKey = ValidateLicenseKey(publicKey);
    if (licenseKey != null)
    {
      SaveLicenseToFile(fileName, licenseKey);
    }
    return licenseKey;
  }

  /// <summary>
  /// Remove the license from the disk
  /// </summary>
  /// <param name="type"></param>
  public virtual void DeleteLicenseForType(Type type)
  {
    var licenseFileName = GetLicenseFileName(LicenseManager.CurrentContext, type);
    CryptoHelper.DeleteFileSafely(licenseFileName);
  }

  public virtual void DeleteLicenseFile(string fileName)
  {
    var licenseFolderPath = GetLicenseDirectory(LicenseManager.CurrentContext, null);
    var name4 = Path.Combine(licenseFolderPath, fileName);
    CryptoHelper.DeleteFileSafely(name4);
  }

  public ClientLicense ValidateLicenseKey(string pub)
  {
    var username = (string)null;
    return __n41ada064598cacdc267014e0(pub, LicenseManager.CurrentContext.UsageMode, false, ref username);
  }

  public ClientLicense InitializeAndValidate(string productName, string pub)
  {
    InitializeRequest(productName);
    return ValidateLicenseKey(pub);
  }

  /// <summary>
  /// Read from the license storage path
  /// </summary>
  /// <param name="fileName">Name of the license file in the license directory</param>
  /// <returns></returns>
  public virtual ClientLicense GetLicense(string fileName)
  {
    var licenseFolderPath = GetLicenseDirectory(LicenseManager.CurrentContext, null);
    var licensePath = Path.Combine(licenseFolderPath, fileName);
    var licenseLine = ReadLicenseLine(licensePath);
    return ValidateLicenseKey(licenseLine);
  }

  public ClientLicense InitializeAndGetLicense(string productName, string pub)
  {
    InitializeRequest(productName);
    return GetLicense(pub);
  }

  /// <summary>
  /// Retrieve a valid license from storage or return null
  /// </summary>
  /// <param name="context"></param>
  /// <param name="type"></param>
  /// <param name="instance"></param>
  /// <param name="allowExceptions"></param>
  /// <returns></returns>
  public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
  {
    ClientLicense license1 = null;
    if (context.UsageMode == LicenseUsageMode.Runtime)
    {
      try
      {
        var cryptoKey = context.GetSavedLicenseKey(type, null);
        license1 = __n41ada064598cacdc267014e0(cryptoKey, context, type);
      }
      catch (Exception)
      {
      }
    }
    if (license1 == null)
    {
      var licensingFilePath = ReadLicenseLine(GetLicenseFileName(context, type));
      license1 = __n41ada064598cacdc267014e0(licensingFilePath, context, type);
    }
    if (license1 == null & allowExceptions)
    {
      throw new LicenseException(type, instance, "Attempted to use a license that wasn't meant for the current application version or product.");
    }
    return license1;
  }

  [Obsolete("LicenseUtilities.GetSavedLicenseKey is obsolete on .net 5")]
  public virtual ClientLicense GetLicense(LicenseContext context, Assembly assembly, Type type)
  {
    if (assembly == null)
    {
      return null;
    }
    var cryptoKey = CryptoHelper.FindEmbeddedResourceValue(assembly, type);
    return __n41ada064598cacdc267014e0(cryptoKey, context, type);
  }

  /// <summary>
  /// Encrypts data with DES and returns it as a formatted string
  /// </summary>
  /// <param name="data"></param>
  /// <param name="productContext"></param>
  /// <returns></returns>
  protected internal virtual string EncryptBytes(byte[] data, AutoTagMode productContext)
  {
    var des = DES.Create();
    des.Key = desKey;
    des.IV = desIV;
    var data1 = des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
    return CryptoHelper.ToFormattedString(data1, productContext);
  }

  /// <summary>
  /// Decrypts a formatted string using DES
  /// </summary>
  /// <param name="data"></param>
  /// <param name="productContext"></param>
  /// <returns></returns>
  protected internal virtual byte[] DecryptBytes(string data, AutoTagMode productContext)
  {
    var data1 = CryptoHelper.ParseFormattedString(data, productContext);
    var des = DES.Create();
    des.Key = desKey;
    des.IV = desIV;
    return des.CreateDecryptor().TransformFinalBlock(data1, 0, data1.Length);
  }

  private static byte[] PadKey(byte[] bytes)
  {
    if (bytes.Length == IntConstants.NextStateKey(7))
    {
      var numArray2 = new byte[CryptoHelper.Identity(IntConstants.NextStateKey(16))];
      Array.Copy(bytes, 0, numArray2, 0, bytes.Length);
      return numArray2;
    }
    return bytes;
  }

  internal static void EncryptLicenseFields(AutoTagSettings productContext)
  {
    byte[] numArray1 = PadKey(zmg(productContext.Description, productContext.Limit));
    productContext.Payload = CryptoHelper.SignSha1(productContext.RsaKey, numArray1);
    var source1 = new byte[CryptoHelper.Identity(IntConstants.NextStateKey(16))];
    Array.Copy(numArray1, 0, source1, 0, IntConstants.NextStateKey(7));
    DES des = DES.Create();
    des.Key = desKey;
    des.IV = source1;
    byte[] bytes = des.CreateEncryptor().TransformFinalBlock(numArray1, 0, numArray1.Length);
    byte[] numArray2 = new byte[CryptoHelper.Identity(productContext.Limit)];
    Array.Copy(bytes, 0, numArray2, 0, productContext.Limit);
    numArray2 = PadKey(numArray2);
    productContext.Preview = CryptoHelper.SignSha1(productContext.RsaKey, numArray2);
  }

  /// <summary>Reads the first line of a license file</summary>
  /// <param name="licensingFilePath">License file name and path</param>
  /// <returns>The first line of the file, or <see langword="null" /> if the file does not exist</returns>
  protected virtual string ReadLicenseLine(string licensingFilePath)
  {
    var str = (string)null;
    try
    {
      if (File.Exists(licensingFilePath))
      {
        var stream = new FileStream(licensingFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        var streamReader = new StreamReader(stream);
        str = streamReader.ReadLine();
        streamReader.Close();
      }
    }
    catch (Exception ex)
    {
      if (!CryptoHelper.RethrowErrors)
      {
        throw;
      }
      else
      {
        var logMsg = string.Format(LicenseMessages.ReadErrorFormat, ex.Message, licensingFilePath);
        LogError(LicenseMessages.ReadErrorCategory, logMsg);
      }
    }
    return str;
  }

  /// <summary>Writes a license key to a license file</summary>
  /// <param name="licensingFilePath">License file name and path</param>
  /// <param name="key">A string representation of the license key to be written to disk</param>
  protected virtual void WriteLicenseFile(string licensingFilePath, string key)
  {
    var fileStream = default(Stream);
    var streamWriter = default(StreamWriter);
    try
    {
      var directoryName = Path.GetDirectoryName(licensingFilePath);
      if (!Directory.Exists(directoryName))
      {
        Directory.CreateDirectory(directoryName);
      }
      fileStream = new FileStream(licensingFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
      streamWriter = new StreamWriter(fileStream);
      streamWriter.WriteLine(key);
      streamWriter.Close();
    }
    catch (Exception ex1)
    {
      if (!CryptoHelper.RethrowErrors)
      {
        throw;
      }
      else
      {
        var logMsg = string.Format(LicenseMessages.WriteErrorFormat, ex1.Message, licensingFilePath);
        LogError(LicenseMessages.WriteErrorCategory, logMsg);
      }
    }
  }

  /// <summary>Build the license directory path</summary>
  /// <param name="context"></param>
  /// <param name="type"></param>
  /// <returns></returns>
  protected virtual string GetLicenseDirectory(LicenseContext context, Type type)
  {
    return CryptoHelper.GetAssemblyDirectory(context, type);
  }

  /// <summary>Build the full license name and location</summary>
  /// <param name="context"></param>
  /// <param name="type"></param>
  /// <returns></returns>
  protected virtual string GetLicenseFileName(LicenseContext context, Type type)
  {
    var licenseFolderPath = GetLicenseDirectory(context, type);
    string name6 = type.FullName;
    string format = "{0}\\{1}.lic";
    return string.Format(format, licenseFolderPath, name6);
  }

  protected virtual void LogError(string eventLogId, string logMessage) => CryptoHelper.WriteTrace(string.Format(eventLogId, currentRequest == null ? LicenseMessages.DefaultProductName : currentRequest.Name), logMessage);
}
