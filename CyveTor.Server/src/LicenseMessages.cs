/// <summary>
/// Logging strings for the license provider
/// </summary>
internal static class LicenseMessages
{
  /// <summary>
  /// FileLicenseProvider formats its file read and write errors through these strings and uses
  /// DefaultProductName when no request is set.
  /// </summary>
  public static string ReadErrorFormat;
  public static string ReadErrorCategory;
  public static string ReservedMessage;
  public static string PlaceholderMessage;
  public static string DefaultProductName;
  public static string WriteErrorFormat;
  public static string WriteErrorCategory;

  /// <summary>
  /// Every message starts as string.Empty.
  /// </summary>
  static LicenseMessages()
  {
    ReadErrorFormat = string.Empty;
    ReadErrorCategory = string.Empty;
    ReservedMessage = string.Empty;
    PlaceholderMessage = string.Empty;
    WriteErrorFormat = string.Empty;
    DefaultProductName = string.Empty;
    WriteErrorCategory = string.Empty;
  }
}
