/*
 * Lists the item attributes a filter criterion can name, numbered from zero.
 */
namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
  public enum FilterCriteria
  {
    Type = 0,
    FileName = 1,
    Size = 2,
    ModificationDate = 3,
    State = 4,
  }
}
