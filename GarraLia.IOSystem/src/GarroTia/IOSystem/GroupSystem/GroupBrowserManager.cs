/*
 * Hands out numbered tokens for group browsing sessions, each backed by a container-resolved
 * RemotingApplicationBrowser kept in a concurrent map until the session ends. Callers start a
 * session with a path, then pull batches of group items with the token until an empty batch
 * arrives, which removes and disposes the session; a session can also be stopped early, singly or
 * all together. The other two calls each use a short-lived browser disposed at the end of the
 * call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Service;
using EnumerableExtensions = Microsoft.Practices.ObjectBuilder2.EnumerableExtensions;
using Microsoft.Practices.Unity;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.IOSystem.GroupSystem
{
	public partial class GroupBrowserManager : IGroupBrowserManager
	{
        private readonly IUnityContainer _container;
		/// <summary>
		/// Incremented atomically so concurrent starts get distinct tokens; the first token issued
		/// is 1.
		/// </summary>
		private long _token;
        private ConcurrentDictionary<long, RemotingApplicationBrowser> _groupBrowserList = new ConcurrentDictionary<long, RemotingApplicationBrowser>();

        public GroupBrowserManager(IUnityContainer container)
        {
            _container = container;
        }

        public long StartLoadingGroup(string path)
        {
            var token = System.Threading.Interlocked.Increment(ref _token);

            var groupBrowser = _container.Resolve<RemotingApplicationBrowser>();
            groupBrowser.Initialise(path, null);

            _groupBrowserList.TryAdd(token, groupBrowser);

            return token;
        }

        public List<GroupItem> GetNextGroupItems(long branchToken, int timeout)
        {
            var results = new List<GroupItem>();

            RemotingApplicationBrowser groupBrowser;
            if (_groupBrowserList.TryGetValue(branchToken, out groupBrowser))
            {
                results = groupBrowser.GetGroupItems(timeout);

                // An empty batch ends the session, so later calls with this token find nothing and
                // return an empty list.
                if (!results.Any())
                {
                    StopLoadingGroup(branchToken);
                }
            }

            return results;
        }

        public void StopLoadingGroup(long branchToken)
        {
            RemotingApplicationBrowser groupBrowser;
            // TryRemove lets only one caller take the entry, so an unknown or already stopped
            // token does nothing and a browser is disposed once here.
            if (_groupBrowserList.TryRemove(branchToken, out groupBrowser))
            {
                groupBrowser.Dispose();
            }
        }

        public void StopLoadingGroups()
        {
            // ToArray takes a snapshot, so entries can be removed while looping.
            foreach (var keyPair in _groupBrowserList.ToArray())
            {
                StopLoadingGroup(keyPair.Key);
            }
        }

        public List<string> GetGroupSelectionRoots(string virtualPath)
        {
            // Roots that differ only by letter case are kept once.
            var roots = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            using (var groupBrowser = _container.Resolve<RemotingApplicationBrowser>())
            {
                groupBrowser.Initialise("", null);

                // Timeout 0; the first group whose virtual path is a case-sensitive prefix of
                // virtualPath is chosen.
                var group = groupBrowser.GetGroupItems(0).FirstOrDefault(g => virtualPath.StartsWith(g.VirtualPath));
                if (group != null)
                {
                    GetGroupSelectionRoots(virtualPath, group, roots);
                }
            }

            return roots.ToList();
        }


        public void CheckGroupSelectionComponents(IList<ISelectionItem> selections, List<string> excludedVirtualPath, IList<VssSelectedComponent> components)
        {
            using (var browser = _container.Resolve<RemotingApplicationBrowser>())
            {
                // Every selection's item path is checked against the same excluded paths and
                // component list.
                EnumerableExtensions.ForEach(selections, s => browser.CheckVssComponents(s.ItemPath, excludedVirtualPath, components));
            }
        }
	}
}
