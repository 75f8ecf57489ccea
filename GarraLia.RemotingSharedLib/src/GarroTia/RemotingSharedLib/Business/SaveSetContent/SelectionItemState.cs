/*
 * Selection states for an item, with Selected as the zero default.
 */
namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    public enum SelectionItemState
    {
        Selected = 0,
        Excluded = 1,
        Unselected = 2
    }
}
