/*
 * Describes an explorer group as a non-file, non-filterable item whose name and virtual path are
 * fixed once set.
 */
namespace GarroTia.ViewModel.Common.Explorer
{
    using RemotingSharedLib.Business;
    using RemotingSharedLib.Business.Filesystem;

    public class GroupFileSystem : FileSystemItem
    {
        private readonly string _name;

        private readonly string _virtualPath;

        public override string FileName => _name;

        public override bool IsFilterable => false;

        public override bool IsFile => false;

        public string VirtualPath => _virtualPath;
    }
}
