/*
 * Declares selection queries and toggling, each keyed by a path and a FileAttributeType.
 * ToggleState returns a SelectionItemState, and GetSelectionsItems can be called without a list,
 * in which case it is passed null.
 */
using System.Collections.Generic;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
  public interface ISelectionManager
    {
        SelectionItemState ToggleState(string path, FileAttributeType type);
        SelectionItemState GetState(string path,  FileAttributeType type);
        bool HasChildren(string path, FileAttributeType type);
        bool HasChildrenWithState(string path, FileAttributeType type, SelectionItemState state);
        IList<ISelectionItem> GetSelectionsItems(IList<ISelectionItem> items = null);
    }
}
