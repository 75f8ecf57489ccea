/*
 * Include or exclude choice, where an unset value is Include because it is zero.
 */
namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
  public enum FilterType
  {
    Include = 0,
    Exclude = 1,
  }
}
