/*
 * A virtual folder that starts with an empty child list and grows later: AddVirtualChild appends
 * to the same list instance that VirtualChildren returns.
 */
using System.Collections.Generic;
using GarroTia.RemotingSharedLib.Business;

namespace GarroTia.ViewModel.Common.Data.DiskView
{

    public class VssFolderItem : FolderItem
    {
        private readonly List<ItemBase> _virtualItemList;

        public VssFolderItem(string folderName, FolderItem parent, IItemBaseFactory folderItemFactory, long? groupId)
            : base(folderName, parent, folderItemFactory, new List<ItemBase>(), groupId)
        {
            _virtualItemList = (List<ItemBase>)VirtualChildren;
        }

        public void AddVirtualChild(ItemBase child)
        {
            _virtualItemList.Add(child);
        }

    }
}
