/*
 * Holds a group row from the database and turns it into a selection GroupItem.
 */
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.SystemIO;

namespace GarraLia.DataAccess.FileSystem
{
    public class GroupInfoDbWrapper : IGroupInfo
    {
        public long Id { get; set; }
        public long? ParentId { get; set; }
        public string VirtualPath { get; set; }
        public string Name { get; set; }
        public string ComponentFullPath { get; set; }
        public long FileCount { get; set; }
        public FileState ErrorState { get; set; }
        public FileState WarningState { get; set; }
        public FileState State { get; set; }
        public bool Processed { get; set; }

        /// <summary>
        /// The virtual path decides the result type. An Undefined application type gives a plain
        /// GroupItem, and any other type gives a CustomGroupItem carrying that type. Both are
        /// marked Optional, whatever the stored State.
        /// </summary>
        public GroupItem ToGroupItem()
        {
            var applicationType = CustomApplication.ParseVirtualPath(VirtualPath);
            if (applicationType == GroupApplicationType.Undefined)
                return new GroupItem(Name, VirtualPath, ComponentFullPath, SelectionItemState.Optional);
            return new CustomGroupItem(Name, VirtualPath, ComponentFullPath, applicationType,
                SelectionItemState.Optional);
        }
    }
}
