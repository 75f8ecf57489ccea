/*
 * Holds two settable strings, a filter and an item path.
 */
namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
  public interface ISelectionFilter
    {
        string Filter { get; set; }

        string ItemPath { get; set; }
    }
}
