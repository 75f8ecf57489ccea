/*
 * Chooses files, directories or either one, and default(FilterTargetType) is File.
 */
namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
  public enum FilterTargetType
  {
    File = 0,
    Directory = 1,
    Any = 2,
  }
}
