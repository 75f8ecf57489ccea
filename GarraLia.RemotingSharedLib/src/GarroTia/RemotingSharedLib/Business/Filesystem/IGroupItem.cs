/*
 * Describes a named group of selection items shown with an icon and a virtual path, with a file
 * state, a selection state and an application type for the group as a whole.
 */
using GarroTia.RemotingSharedLib.Business.Information;

namespace GarroTia.RemotingSharedLib.Business.Filesystem
{
    public interface IGroupItem
    {
        string VirtualPath { get; set; }
        string Name { get; set; }
        string IconPath { get; set; }
        System.Collections.Generic.List<GarroTia.RemotingSharedLib.Business.SaveSetContent.ISelectionItem> Selection { get; set; }
        GarroTia.RemotingSharedLib.Business.SaveSetContent.FileState State { get; set; }

        SelectionItemState SelectionState { get; set; }
        string ComponentFullPath { get; set; }

        GroupApplicationType GroupType { get; set; }
    }
}
