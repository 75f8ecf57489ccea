/*
 * Keeps concurrent browsing sessions over save-set groups, each an ApplicationBrowser resolved
 * from the Unity container and indexed by a numeric token. StartLoadingGroup creates and registers
 * a session, and GetNextGroupItems pulls batches from it. A session is disposed and removed when a
 * batch comes back empty or when StopLoadingGroup or StopLoadingGroups is called.
 * GetGroupSelectionRoots and CheckGroupSelectionComponents use short-lived browsers that are
 * disposed before the call returns.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;
using Unity;


namespace GarraLia.IOSystem.GroupSystem
{
    public partial class GroupBrowserManager : IGroupBrowserManager
    {
        #region Private fields

        /// <summary>
        /// Live sessions keyed by token, held in a concurrent dictionary so calls on different
        /// tokens can arrive from different threads.
        /// </summary>
        private ConcurrentDictionary<long, ApplicationBrowser> _groupBrowserList = new ConcurrentDictionary<long, ApplicationBrowser>();

        private readonly IUnityContainer _container;

        /// <summary>
        /// Last issued token. It is incremented atomically, so each StartLoadingGroup gets a
        /// distinct value, starting at 1.
        /// </summary>
        private long _token;

        #endregion

        #region Constructors

        public GroupBrowserManager(IUnityContainer container)
        {
            _container = container;
        }

        #endregion

        #region Public methods

        public long StartLoadingGroup(string path)
        {
            var tag = Interlocked.Increment(ref _token);

            var appBrowser = _container.Resolve<ApplicationBrowser>();

            appBrowser.Initialise(path, null);

            // The token is freshly issued, so TryAdd cannot collide with an existing entry.
            _groupBrowserList.TryAdd(tag, appBrowser);

            return tag;
        }

        /// <summary>
        /// An unknown or already stopped token yields an empty list. An empty batch is treated as
        /// the end of the group, so the session is disposed and later calls with the same token
        /// also return empty.
        /// </summary>
        public List<GroupItem> GetNextGroupItems(long branchToken, int timeout)
        {
            var groupItems = new List<GroupItem>();

            ApplicationBrowser appBrowser;

            if (_groupBrowserList.TryGetValue(branchToken, out appBrowser))
            {
                groupItems = appBrowser.GetGroupItems(timeout);

                if (!groupItems.Any())
                    StopLoadingGroup(branchToken);
            }

            return groupItems;
        }

        public void StopLoadingGroup(long branchToken)
        {
            ApplicationBrowser appBrowser;

            if (_groupBrowserList.TryRemove(branchToken, out appBrowser))
            {
                appBrowser.Dispose();
            }
        }

        public void StopLoadingGroups()
        {
            // Iterates a snapshot, so removing entries inside the loop does not disturb the
            // enumeration.
            foreach (var item in _groupBrowserList.ToArray())
            {
                StopLoadingGroup(item.Key);
            }
        }

        /// <summary>
        /// Opens a throwaway browser at the top level and finds the first top-level group whose
        /// virtual path is a prefix of virtualPath. The overload taking that group then fills the
        /// set, which removes duplicates with the OS path comparer. An unmatched path returns an
        /// empty list.
        /// </summary>
        public List<string> GetGroupSelectionRoots(string virtualPath)
        {
            var results = new HashSet<string>(StringExtensions.OsPathStringComparer);

            using (ApplicationBrowser appBrowser = _container.Resolve<ApplicationBrowser>())
            {
                appBrowser.Initialise("", null);

                var startItems = appBrowser.GetGroupItems(0);

                var fullPathGroupItem = startItems.FirstOrDefault(g => virtualPath.PathStartsWith(g.VirtualPath));

                if (fullPathGroupItem != null)
                    GetGroupSelectionRoots(virtualPath, fullPathGroupItem, results);
            }

            return results.ToList();
        }

        public void CheckGroupSelectionComponents(IList<ISelectionItem> selections, List<string> excludedVirtualPath, IList<VssSelectedComponent> components)
        {
            using (ApplicationBrowser browser = _container.Resolve<ApplicationBrowser>())
            {
                // Each selection's item path is checked against the VSS components, with the
                // excluded virtual paths passed along unchanged.
                selections.ForEach(s => browser.CheckVssComponents(s.ItemPath, excludedVirtualPath, components));
            }
        }
        #endregion
    }
}
