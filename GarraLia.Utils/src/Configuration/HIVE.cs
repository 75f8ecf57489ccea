namespace GarraLia.Utils.Configuration
{
  /// <summary>
  /// Registry hive handles as WMI's StdRegProv takes them (hDefKey).
  /// </summary>
  public enum HIVE : uint
  {
    HKEY_CURRENT_USER = 0x80000001
  }
}
