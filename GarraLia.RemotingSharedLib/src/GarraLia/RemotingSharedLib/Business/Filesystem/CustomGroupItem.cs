/*
 * A group item whose application type is given at construction instead of being fixed at Standard,
 * plus a settable ApplicationId.
 */
using System;

namespace GarraLia.RemotingSharedLib.Business.Filesystem
{
    [Serializable]
    public class CustomGroupItem : GroupItem
    {
        public CustomGroupItem(string name, string virtualPath, GroupApplicationType type, SelectionItemState selectionState = SelectionItemState.Unselected)
            : base(name, virtualPath, selectionState)
        {
            GroupType = type;
        }

        public CustomGroupItem(string name, string virtualPath, string componentFullPath, GroupApplicationType type, SelectionItemState selectionState = SelectionItemState.Unselected)
            : base(name, virtualPath, componentFullPath, selectionState)
        {
            GroupType = type;
        }

        /// <summary>
        /// This is a get-only override assigned once in the constructors, so the type cannot change
        /// after creation.
        /// </summary>
        public override GroupApplicationType GroupType { get; }

        public string ApplicationId { get; set; }
    }
}
