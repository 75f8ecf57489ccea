/*
 * Read-only view of one entry in an application backup group: its virtual and component paths,
 * file name, icon, file and selection states, group type and the selection items it covers.
 */
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.RemotingSharedLib.Business.Filesystem
{
    /// <summary>
    /// Interface définissant un item d'un groupe d'application de sauvegarde.
    /// </summary>
    public interface IGroupItem
    {
        string VirtualPath { get; }
        string FileName { get; }
        string IconPath { get;  }
        List<ISelectionItem> Selection { get; }
        FileState State { get; }

        SelectionItemState SelectionState { get; }

        string ComponentFullPath { get; }
        GroupApplicationType GroupType { get; }
    }
}
