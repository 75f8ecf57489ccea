/*
 * Lists the application groups of a browsable tree and the items beneath them, one level per
 * request. Initialise or GetState splits a virtual path into segments, and GetGroupItems then
 * drains, under a time budget, an enumerator that GetEnumerator picks from the first segment. That
 * enumerator is kept, so the next call resumes where the last one stopped. At the root the fixed
 * groups, plus server groups when IsProVersion is set, appear only if HasChildren finds content;
 * deeper paths go to the helper for their root segment. The SageSpain root relies on HasChildren
 * having run first, because it reads the list that SageHelper.HasGroupItems caches.
 */
using NLog;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Unity;

namespace GarraLia.IOSystem.GroupSystem
{
    public partial class ApplicationBrowser : IGroupBrowser
    {
        /// <summary>
        /// Unity fills these properties by property injection after construction, and the methods
        /// below use them without null checks.
        /// </summary>
        [Dependency]
        public IVssHelper VssHelper { get; set; }

        [Dependency]
        public IPreferencesManager Preferences { get; set; }

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public IEnvironment Environment { get; set; }

        [Dependency]
        public ICustomApplications CustomApplications { get; set; }

        [Dependency]
        public ILogger Logger { get; set; }

        [Dependency]
        public SoftwareConfig SoftwareConfig { get; set; }

        /// <summary>
        /// Kept between GetGroupItems calls so that a listing cut off by the timeout continues on
        /// the next call; null means it must be rebuilt.
        /// </summary>
        private IEnumerator<GroupItem> _groupIterEnumerator;
        private ISelectionManager _selectionManager;
        /// <summary>
        /// _path is the raw virtual path and _paths holds its non-empty segments; GetEnumerator
        /// switches on the first segment.
        /// </summary>
        private string _path;
        private IList<string> _paths;
        private bool _initialised;

        private IEnumerable<GroupItem> GetBaseGroups()
        {
            string userName = Environment.GetUserNameFromSID(Preferences.LocalPref.LastUserSID);
            // The user's name, when it can be found from the stored SID, is added as " (name)" to
            // the browser and email labels only.
            if (!string.IsNullOrEmpty(userName))
            {
                userName = " (" + userName + ")";
            }
            // The second argument is the virtual path that GetEnumerator and HasChildren match on,
            // so these four strings must stay in step with their switch cases.
            yield return new GroupItem(LocalizedStrings.Instance.group_application_navigator + userName, "Browser", SelectionItemState.Included);

            yield return new GroupItem(LocalizedStrings.Instance.group_application_email + userName, "Email", SelectionItemState.Included);

            yield return new GroupItem("Sage", "SageSpain", SelectionItemState.Included);

            yield return new GroupItem(LocalizedStrings.Instance.group_application_custom, "Custom Applications", SelectionItemState.Included);
        }

        public void Initialise(string path, ISelectionManager selectionManager = null)
        {
            _selectionManager = selectionManager;
            _path = path;
            // Empty entries are dropped, so "\Email\Inbox\" gives ["Email", "Inbox"], and a path
            // made only of separators gives no segments, which GetEnumerator treats as the root.
            _paths = path.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

            // Clearing the enumerator makes the next GetGroupItems start a fresh listing for the
            // new path.
            _groupIterEnumerator = null;
            _initialised = true;
        }

        public List<GroupItem> GetGroupItems(int timeout)
        {
            if (!_initialised)
            {
                throw new InvalidOperationException("RemotingApplicationBrowser : Has not been intialised correctly");
            }

            // Built lazily and then reused, so repeated calls page through one listing instead of
            // restarting it.
            if (_groupIterEnumerator == null)
            {
                _groupIterEnumerator = GetEnumerator();
            }

            var items = new List<GroupItem>();
            Stopwatch watch = Stopwatch.StartNew();
            // A timeout of 0 means no limit. Time is checked before each MoveNext, so one slow
            // MoveNext can still run past the budget.
            while ((timeout == 0 || watch.ElapsedMilliseconds < timeout) && _groupIterEnumerator.MoveNext())
            {
                var item = _groupIterEnumerator.Current;
                if (item != null)
                {
                    // Any state the item came with is replaced: the selection manager decides it,
                    // and without a manager every item is Included.
                    item.SelectionState = _selectionManager?.GetState(item.VirtualPath, FileAttributeType.AppDescendant) ?? SelectionItemState.Included;
                    items.Add(item);
                }
            }

            return items;
        }

        /// <summary>
        /// Application groups carry their files in each GroupItem's Selection, so there is no file
        /// listing of their own.
        /// </summary>
        public List<FileItem> GetGroupFileItems(int timeout)
        {
            return new List<FileItem>();
        }

        /// <summary>
        /// The root sequence is lazy, so GetBaseGroups and HasChildren run inside the MoveNext
        /// calls of GetGroupItems and count against its timeout.
        /// </summary>
        private IEnumerator<GroupItem> GetEnumerator()
        {
            // Root
            if (string.IsNullOrEmpty(_path) || !_paths.Any())
            {
                IEnumerable<GroupItem> results = GetBaseGroups();

                if (SoftwareConfig.IsProVersion)
                {
                    results = results.Concat(VssHelper.GetGroupItemsForServer("", _paths));
                }

                // A group with nothing beneath it is hidden; for example, the email group shows
                // only when MailHelper.HasGroupItems returns true.
                return results.Where(HasChildren).GetEnumerator();
            }
            else
            {
                string root = _paths.FirstOrDefault() ?? "";
                // Only the first segment picks the source, and the full segment list goes to the
                // helper so it can walk deeper levels.
                switch (root)
                {
                    // Favorites folder
                    case "Browser":
                        return FavoritesHelper.GetGroupItemsForFavorites(Preferences, Logger, root, _paths).GetEnumerator();

                    // Mail folder
                    case "Email":
                        return MailHelper.GetGroupItemsForMail(Preferences, FileSystem, Logger, root, _paths).GetEnumerator();

                    // Sage folder
                    case "SageSpain":
                        return Sage.SageHelper.GetApplications(FileSystem, root, _paths).GetEnumerator();

                    // Custom Applications
                    case "Custom Applications":
                        return CustomApplications.GetApplications(_paths).GetEnumerator();
                }

                // Any other root is treated as a server group, which exists only when IsProVersion
                // is set; otherwise the listing is empty.
                if (!SoftwareConfig.IsProVersion)
                {
                    return Enumerable.Empty<GroupItem>().GetEnumerator(); ;
                }

                return VssHelper.GetGroupItemsForServer(root, _paths).GetEnumerator();
            }
        }

        /// <summary>
        /// Called once per root group. For SageSpain this call also refreshes the cached
        /// application list that SageHelper.GetApplications reads later.
        /// </summary>
        private bool HasChildren(GroupItem group)
        {
            switch (group.VirtualPath)
            {
                case "Browser":
                    return FavoritesHelper.HasGroupItems(Preferences, Logger);

                case "Email":
                    return MailHelper.HasGroupItems(Preferences, FileSystem, Logger);

                case "SageSpain":
                    return Sage.SageHelper.HasGroupItems(FileSystem);

                case "Custom Applications":
                    return CustomApplications.HasGroupItems();
            }

            return SoftwareConfig.IsProVersion && VssHelper.HasGroupItems(group.VirtualPath);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Answers whether path exists by listing its parent. For "Email\Inbox", _path is kept but
        /// _paths is cut to ["Email"], the email group is enumerated in full, and the result is
        /// whether any item's VirtualPath equals "Email\Inbox". A single segment such as "Browser"
        /// is cut to no segments, so the root list is searched instead. The selection manager from
        /// the last Initialise is kept, and any paged listing in progress is lost.
        /// </summary>
        public FileSystemState GetState(string path, FileAttributeType type, Predicate<IFilterable> predicate = null)
        {
            _path = path;
            _paths = _path.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            _groupIterEnumerator = null;
            _initialised = true;

            if (_paths.Any())
            {
                _paths = _paths.Take(_paths.Count() - 1).ToList();
            }

            // A timeout of 0 enumerates everything, so a match near the end of the list is still
            // found.
            var targetGroup = GetGroupItems(0).Any(p => p.VirtualPath.PathEquals(_path));
            return targetGroup ? FileSystemState.Completed : FileSystemState.Undefined;
        }

        public void CheckVssComponents(string path, List<string> excludedVirtualPath, IList<VssSelectedComponent> components)
        {
            // Initialise without a manager clears the selection manager and any listing in
            // progress.
            Initialise(path);

            string root = _paths.FirstOrDefault() ?? "";
            // Application roots have no server components to check, so only other roots are passed
            // on, and only when IsProVersion is set.
            switch (root)
            {
                case "Browser":
                case "Email":
                case "SageSpain":
                case "Custom Applications":
                    break;

                default:
                    if (SoftwareConfig.IsProVersion)
                    {
                        VssHelper.CheckVssComponentsForServer(path, root, _paths, components, excludedVirtualPath);
                    }
                    break;
            }
        }
    }
}
