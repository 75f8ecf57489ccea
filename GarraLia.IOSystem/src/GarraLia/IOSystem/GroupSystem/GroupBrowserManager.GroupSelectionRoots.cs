using System.Collections.Generic;
using System.Linq;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.Utils.Extensions.Core;
using Unity;

namespace GarraLia.IOSystem.GroupSystem
{
    public partial class GroupBrowserManager
    {
        /// <summary>
        /// Collects the selection paths of the group and of every group below it that lies at or
        /// under virtualPath. Only children on the way to virtualPath or under it are browsed.
        /// </summary>
        private void GetGroupSelectionRoots(string virtualPath, GroupItem groupItem, HashSet<string> results)
        {
            var target = virtualPath.NormalizePath();
            var groupPath = groupItem.VirtualPath.NormalizePath();

            if (groupPath.PathStartsWith(target) && groupItem.Selection != null)
            {
                foreach (var selection in groupItem.Selection)
                    results.Add(selection.ItemPath);
            }

            List<GroupItem> children;
            using (ApplicationBrowser appBrowser = _container.Resolve<ApplicationBrowser>())
            {
                appBrowser.Initialise(groupItem.VirtualPath, null);
                children = appBrowser.GetGroupItems(0);
            }

            foreach (var child in children.Where(c => c.VirtualPath != null))
            {
                var childPath = child.VirtualPath.NormalizePath();
                if (!childPath.PathEquals(groupPath) && (target.PathStartsWith(childPath) || childPath.PathStartsWith(target)))
                    GetGroupSelectionRoots(virtualPath, child, results);
            }
        }
    }
}
