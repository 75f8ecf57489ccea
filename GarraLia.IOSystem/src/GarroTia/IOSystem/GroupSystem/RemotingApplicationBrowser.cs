/*
 * Lists a virtual tree of application groups. At the root it offers four fixed groups, plus server
 * groups from VssHelper in pro builds, and keeps only the groups that report children. Below the
 * root, the first path segment picks which helper supplies the items. Initialise or GetState must
 * run first; GetGroupItems then pulls from a lazily built enumerator that is kept between calls,
 * so a listing can be returned in pieces under a time budget. Win32Wrapper starts a separate
 * helper executable and exchanges one command and its reply over a named pipe named by a fresh
 * GUID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GarroTia.Business.Preferences;
using GarroTia.IOSystem.GroupSystem.CustomApplications;
using GarroTia.IOSystem.GroupSystem.Sage;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Service;
using GarroTia.RemotingSharedLib.Service.Core.Response;
using GarroTia.RemotingSharedLib.SystemIO;
using GarroTia.Utils.Extensions.Core;
using log4net;
using Microsoft.Practices.Unity;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.IOSystem.GroupSystem
{
    public class RemotingApplicationBrowser : IGroupBrowser
    {
        #region Variables

        /// <summary>
        /// Kept across GetGroupItems calls so a call that ran out of time resumes where the last
        /// one stopped; Initialise and GetState set it back to null so the next call starts over on
        /// the new path.
        /// </summary>
        private IEnumerator<GroupItem> _groupIterEnumerator;
        private ISelectionManager _selectionManager;
        private string _path;
        /// <summary>
        /// Path segments split on the directory separator with empty entries dropped, so
        /// "\Email\Inbox\" gives ["Email", "Inbox"]; the first segment chooses the helper in
        /// GetEnumerator.
        /// </summary>
        private IList<string> _paths;
        /// <summary>
        /// Set only by Initialise or GetState; GetGroupItems throws until one of them has run.
        /// </summary>
        private bool _initialised;

        #endregion

        #region Properties

        /// <summary>
        /// Filled by Unity property injection; GetEnumerator and HasChildren use these, so they
        /// must be set before GetGroupItems is called.
        /// </summary>
        [Dependency]
        public IVssHelper VssHelper { get; set; }

        [Dependency]
        public IApplicationPreferences Preferences { get; set; }

        [Dependency]
        public IEnvironment Environment { get; set; }

        #endregion

        /// <summary>
        /// Lazily yields the four fixed root groups in a fixed order. Only the first two names get
        /// the user suffix; the Sage name is a literal and the custom group has no suffix.
        /// </summary>
        private IEnumerable<GroupItem> GetBaseGroups()
        {
            var userName = Environment.GetUserNameFromSID(Preferences.Local.LastUserSID);
            if (!string.IsNullOrEmpty(userName))
            {
                // A user name "user1" becomes " (user1)"; an empty or null name is left as is, so
                // no suffix is appended.
                userName = string.Format(" ({0})", userName);
            }

            yield return new GroupItem
            {
                Name = LocalizedStrings.Instance.group_application_navigator + userName,
                VirtualPath = "Browser"
            };
            yield return new GroupItem
            {
                Name = LocalizedStrings.Instance.group_application_email + userName,
                VirtualPath = "Email"
            };
            yield return new GroupItem
            {
                Name = "Sage",
                VirtualPath = "SageSpain"
            };
            yield return new GroupItem
            {
                Name = LocalizedStrings.Instance.group_application_custom,
                VirtualPath = "Custom Applications"
            };
        }

        #region IApplicationBrowser Members

        /// <summary>
        /// The path must not be null, because Split is called on it; passing no selection manager
        /// makes every listed item report Selected.
        /// </summary>
        public void Initialise(string path, ISelectionManager selectionManager = null)
        {
            _selectionManager = selectionManager;
            _path = path;
            _paths = path.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            // Discards any partly consumed enumerator so the next GetGroupItems starts from the
            // new path.
            _groupIterEnumerator = null;
            _initialised = true;
        }

        /// <summary>
        /// Timeout is in milliseconds and 0 means no limit. The budget is checked only between
        /// items, so one slow MoveNext can run past it. Later calls continue the same enumeration
        /// and return an empty list once it is exhausted.
        /// </summary>
        public List<GroupItem> GetGroupItems(int timeout)
        {
            if (!_initialised)
            {
                throw new InvalidOperationException("RemotingApplicationBrowser : Has not been intialised correctly");
            }

            if (_groupIterEnumerator == null)
            {
                _groupIterEnumerator = GetEnumerator();
            }

            var list = new List<GroupItem>();
            var timer = Stopwatch.StartNew();
            while ((timeout == 0 || timer.ElapsedMilliseconds < timeout) && _groupIterEnumerator.MoveNext())
            {
                var item = _groupIterEnumerator.Current;
                // With no selection manager, or when GetState returns null, the item is marked
                // Selected.
                item.SelectionState = _selectionManager?.GetState(item.VirtualPath, FileAttributeType.All) ??
                                      SelectionItemState.Selected;
                list.Add(item);
            }

            return list;
        }

        public List<FileItem> GetGroupFileItems(int timeout)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The root listing is used when the path is empty or has no segments; for example "\"
        /// splits to nothing.
        /// </summary>
        private IEnumerator<GroupItem> GetEnumerator()
        {
            if (string.IsNullOrEmpty(_path) || !_paths.Any())
            {
                var groups = GetBaseGroups();
                if (SoftwareInfo.IsProVersion)
                {
                    // In pro builds, server groups for an empty server name are appended after the
                    // fixed groups.
                    groups = groups.Concat(VssHelper.GetGroupItemsForServer("", _paths));
                }

                // The Where filter runs lazily, so HasChildren is called for each group only as
                // the enumerator advances. For the Sage group, that call also refreshes
                // SageHelper's cache, which the Sage listing reads later.
                return groups.Where(HasChildren).GetEnumerator();
            }

            // Segment names are matched case-sensitively against the four fixed virtual paths.
            string activeAppName = _paths.FirstOrDefault() ?? "";
            switch (activeAppName)
            {
                case "Browser":
                    return FavoritesHelper.GetGroupItemsForFavorites(Preferences, activeAppName, _paths).GetEnumerator();
                case "Email":
                    return MailHelper.GetGroupItemsForMail(Preferences, activeAppName, _paths).GetEnumerator();
                case "SageSpain":
                    return SageHelper.GetApplications(Preferences, activeAppName, _paths).GetEnumerator();
                case "Custom Applications":
                    return CustomApplicationsHelper.GetApplications(Preferences, _paths).GetEnumerator();
            }

            // Any other first segment is treated as a server name in pro builds; otherwise the
            // listing is empty.
            return (SoftwareInfo.IsProVersion ? VssHelper.GetGroupItemsForServer(activeAppName, _paths) : Enumerable.Empty<GroupItem>()).GetEnumerator();
        }

        /// <summary>
        /// Decides whether a root group is shown; groups that match none of the fixed paths are the
        /// server groups from VssHelper.
        /// </summary>
        private bool HasChildren(GroupItem group)
        {
            switch (group.VirtualPath)
            {
                case "Browser":
                    return FavoritesHelper.HasGroupItems(Preferences);
                case "Email":
                    return MailHelper.HasGroupItems(Preferences);
                case "SageSpain":
                    return SageHelper.HasGroupItems(Preferences);
                case "Custom Applications":
                    return CustomApplicationsHelper.HasGroupItems();
                default:
                    return SoftwareInfo.IsProVersion? VssHelper.HasGroupItems(group.VirtualPath) : false;
            }
        }


        #endregion

        public void Dispose()
        {

        }



        /// <summary>
        /// Points the browser at the parent of the path and reports whether the path is one of the
        /// parent's children. For "Email\Inbox", the segments become ["Email"], Email's items are
        /// listed, and each VirtualPath is compared with "Email\Inbox". The existing selection
        /// manager is kept, and afterwards the browser state stays on that parent listing.
        /// </summary>
        public FileSystemState GetState(string path, FileAttributeType type, Predicate<IFilterable> predicate = null)
        {
            _path = path;
            _paths = _path.Split(new[] {Path.DirectorySeparatorChar}, StringSplitOptions.RemoveEmptyEntries);
            _groupIterEnumerator = null;
            _initialised = true;

            if (_paths.Any())
            {
                // Drops the last segment. For a single segment such as "Email", no segments are
                // left, so the root groups are listed and compared with "Email".
                _paths = _paths.Take(_paths.Count() - 1).ToList();
            }

            // item exist
            if (GetGroupItems(0).Any(p => p.VirtualPath.IsIdenticalPath(_path))) return FileSystemState.Exists;

            return FileSystemState.NotExists;
        }

        /// <summary>
        /// Only server groups add VSS components. The four fixed application groups are ignored,
        /// and Initialise here clears any selection manager.
        /// </summary>
        public void CheckVssComponents(string path, List<string> excludedVirtualPath, IList<VssSelectedComponent> components)
        {
            Initialise(path);
            string activeAppName = _paths.FirstOrDefault() ?? "";
            switch (activeAppName)
            {
                case "Browser":
                case "Email":
                case "SageSpain":
                case "Custom Applications":
                    break;
                default:
                    if (SoftwareInfo.IsProVersion)
                    {
                        VssHelper.CheckVssComponentsForServer(path, activeAppName, _paths, components, excludedVirtualPath);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Runs the GarraLia.W32Wrapper.exe helper from the entry assembly's folder and exchanges a
    /// single text command with it over a named pipe.
    /// </summary>
    internal class Win32Wrapper
    {
        #region private fields

        private static readonly ILog _logger = LogManager.GetLogger("Win32Wrapper");
        #endregion

        /// <summary>
        /// Starts the helper with the pipe name as its only argument, logs its output and error
        /// lines, and returns whatever reply GetResponse gets. If Start throws, the exception is
        /// not caught here. The process object is disposed when the method returns, without waiting
        /// for the helper to exit.
        /// </summary>
        public string CallWrapper(string commandName)
        {
            // A new GUID for each call gives each call its own pipe name.
            var pipeName = Guid.NewGuid().ToString();
            var processInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                FileName = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "GarraLia.W32Wrapper.exe"),
                Arguments = pipeName,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };

            _logger.Info($"Execute command : {processInfo.FileName} {processInfo.Arguments}");
            using (var process = new Process
            {
                StartInfo = processInfo
            })
            {
                process.OutputDataReceived += (sender, e) =>
                {
                    _logger.InfoFormat("[Script output] {0}", e.Data);
                };

                process.ErrorDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        _logger.InfoFormat("[Script error] {0}", e.Data);
                    }
                };

                process.Start();
                // Asynchronous reading can only begin after Start, and it keeps the redirected
                // output drained while the pipe exchange runs.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                return GetResponse(pipeName, commandName);
            }
        }

        /// <summary>
        /// Connects as a client to the local pipe, waiting up to 60000 ms, sends the command as
        /// ASCII followed by a newline, then reads until the helper closes its end. Any exception
        /// is logged and an empty string is returned, so callers treat "" as no answer.
        /// </summary>
        private string GetResponse(string pipeName, string command)
        {
            using (var pipeStream = new System.IO.Pipes.NamedPipeClientStream(".", pipeName, System.IO.Pipes.PipeDirection.InOut, System.IO.Pipes.PipeOptions.None))
            {

                try
                {
                    pipeStream.Connect(60000);
                    byte[] buffer = System.Text.Encoding.ASCII.GetBytes(command + "\n");
                    pipeStream.Write(buffer, 0, buffer.Length);

                    using (var sr = new StreamReader(pipeStream))
                    {
                        return sr.ReadToEnd();
                    }

                }
                catch (Exception e)
                {
                    _logger.Error($"Cannot get response for '{command}' command", e);
                }
            }

            return string.Empty;

        }
    }
}
