/*
 * Describes a selectable group by virtual path, name, icon and selection list. Plain groups
 * default to the Standard type, while CustomGroupItem sets its own type and adds an application
 * id.
 */
using System.Collections.Generic;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.RemotingSharedLib.Business.Filesystem
{
    [System.Serializable]
    public class GroupItem : IGroupItem
    {
        #region Constructors

        public GroupItem()
        {
            GroupType = GroupApplicationType.Standard;
        }

        #endregion

        #region Properties

        public string VirtualPath { get; set; }
        public string Name { get; set; }
        public string IconPath { get; set; }
        public List<ISelectionItem> Selection { get; set; }
        public FileState State { get; set; }

        #endregion

        #region Methods

        public override string ToString()
        {
            // Formats as "Name (VirtualPath)", for example "Docs (D:\Docs)"; a null part prints as
            // empty.
            return string.Format("{0} ({1})", Name, VirtualPath);
        }

        #endregion

        public SelectionItemState SelectionState { get; set; }

        public string ComponentFullPath { get; set; }
        public GroupApplicationType GroupType { get; set; }
    }

    [System.Serializable]
    public class CustomGroupItem : GroupItem
    {
        public CustomGroupItem(GroupApplicationType type)
        {
            // The base constructor runs first and sets Standard, then this line overwrites it with
            // the given type.
            GroupType = type;
        }

        public string ApplicationId { get; set; }
    }
}
