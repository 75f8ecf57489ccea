/*
 * Standard group node with an optional component path, icon, selection list and state; its
 * GroupType is Standard unless a subclass overrides it.
 */
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.Utils.Extensions.Core;
using System;
using System.Collections.Generic;

namespace GarraLia.RemotingSharedLib.Business.Filesystem
{
    [Serializable]
    public class GroupItem : GroupSystemItem, IGroupItem
    {
        /// <summary>
        /// This overload leaves ComponentFullPath null, and in both overloads Selection stays null
        /// until it is assigned.
        /// </summary>
        public GroupItem(string name, string virtualPath, SelectionItemState selectionState = SelectionItemState.Unselected)
            : base(name, virtualPath, selectionState)
        {

        }

        public GroupItem(string name, string virtualPath, string componentFullPath, SelectionItemState selectionState = SelectionItemState.Unselected)
            : base(name, virtualPath, selectionState)
        {
            ComponentFullPath = componentFullPath;
        }

        public string IconPath { get; set; }
        public List<ISelectionItem> Selection { get; set; }
        public FileState State { get; set; }

        public override string ToString()
        {
            // For example, name "Docs" and virtual path "Groups\Docs" give "Docs (Groups\Docs)".
            return FileName + " (" + VirtualPath + ")";
        }

        public string ComponentFullPath { get; set; }

        public override GroupApplicationType GroupType
        {
            get { return GroupApplicationType.Standard; }
        }
    }
}
