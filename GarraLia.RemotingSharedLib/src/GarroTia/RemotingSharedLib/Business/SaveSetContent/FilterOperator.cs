/*
 * Two-valued comparison operator in which Equal is the zero default.
 */
namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
  public enum FilterOperator
  {
    Equal = 0,
    NotEqual = 1,
  }
}
