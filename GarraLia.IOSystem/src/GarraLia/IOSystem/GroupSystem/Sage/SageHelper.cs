/*
 * Detects installed applications through an external helper process and turns them into browsable
 * groups whose selections point at their data folders. HasGroupItems checks the registry, asks
 * Win32Wrapper for an XML list, and keeps only applications that have a title, an existing folder
 * and a recognised executable. It stores them in a static cache shared by all callers.
 * GetApplications later reads a snapshot of that cache, so nothing is listed until HasGroupItems
 * has run. Each group's Selection comes from a JSON resource embedded for the application's name,
 * with wildcard entries expanded against folders on disk.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace GarraLia.IOSystem.GroupSystem.Sage
{
    internal class SageHelper
    {
        private static readonly object _sync = new object();
        /// <summary>
        /// Replaced as a whole under _sync and never changed in place; it stays null until a
        /// detection succeeds.
        /// </summary>
        private static volatile List<SageApplication> _applications;

        public static IEnumerable<GroupItem> GetApplications(IFileSystem fileSystem, string path, IList<string> paths)
        {
            List<SageApplication> applications;
            lock (_sync)
            {
                // A copy taken under the lock, so a refresh that runs during this listing does not
                // affect it.
                applications = _applications?.ToList();
            }

            // Only the SageSpain level itself, such as segments ["SageSpain"], lists applications;
            // deeper paths yield nothing because each group carries its files in Selection.
            if (paths.Count <= 1)
            {
                if (applications != null)
                {
                    foreach (var app in applications)
                    {
                        var groupItem = CreateGroup(app, fileSystem);
                        if (groupItem != null)
                        {
                            yield return groupItem;
                        }
                    }
                }
            }
        }

        private static GroupItem CreateGroup(SageApplication application, IFileSystem fileSystem)
        {
            if (!string.IsNullOrEmpty(application.Path))
            {
                // For the label only, an "\exe\" segment is cut out regardless of case, so
                // "C:\App\EXE\Bin" becomes "C:\App\Bin".
                var path = Regex.Replace(application.Path, @"\\exe\\", @"\", RegexOptions.IgnoreCase);
                switch (application.Name)
                {
                    case "SP ContaPlus":
                    case "SP FacturaPlus":
                    case "SP NominaPlus":
                        // The virtual path keeps the unmodified path with each backslash turned
                        // into '|', so it stays one segment: name X with path "C:\App" gives
                        // "SageSpain\X [C:|App]". The Undefined state is later overwritten by
                        // ApplicationBrowser.GetGroupItems.
                        return new GroupItem(application.Title + " (" + path.GetDirectoryName() + ")", "SageSpain\\" + application.Name + " [" + application.Path.Replace(@"\", "|") + "]", SelectionItemState.Undefined)
                        {
                            Selection = CreateSelection(application.Name, application.Path, fileSystem)
                        };
                }
            }

            // Applications with no path, or with a name not listed above, produce no group.
            return null;
        }

        private static List<ISelectionItem> CreateSelection(string appName, string appPath, IFileSystem fileSystem)
        {
            var result = new List<ISelectionItem>();
            // The resource name is this namespace plus the application name; if the resource is
            // missing, the selection stays empty.
            string resourceFile = "GarraLia.IOSystem.GroupSystem.Sage." + appName + ".json";
            var stream = Assembly.GetAssembly(typeof(SageHelper)).GetManifestResourceStream(resourceFile);
            if (stream != null)
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    SageSelection selection = JsonConvert.DeserializeObject<SageSelection>(reader.ReadToEnd());
                    foreach (var item in selection.SelectionItems)
                    {
                        if (item.ItemPath.Contains("*"))
                        {
                            // The pattern splits at its first '*', so "Data*\Sub" gives prefix
                            // "Data" and relative part "Sub"; a leading '*' keeps the whole text
                            // as the prefix and leaves no relative part.
                            var pos = item.ItemPath.IndexOf("*");
                            var basePath = appPath;
                            var directoryName = pos > 0 ? item.ItemPath.Substring(0, pos) : item.ItemPath;
                            var relativePath = pos > 0 ? item.ItemPath.Substring(pos + 1).TrimStart(Path.DirectorySeparatorChar) : "";

                            // A "..\" prefix moves the search to the parent of appPath, so "..\V*"
                            // searches the parent for folders whose names start with "V".
                            if (directoryName.StartsWith(@"..\"))
                            {
                                // Get version directories
                                directoryName = directoryName.Substring(3);
                                basePath = appPath.GetParentDirectory();
                            }

                            var dirs = fileSystem.Directory.GetDirectories(true, basePath, directoryName + "*");
                            foreach (var dir in dirs)
                            {
                                // Exclude same directory as appPath
                                if (string.Compare(dir.GetDirectoryName(), directoryName, StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    // Each match is added as a separate item cloned from the
                                    // template entry.
                                    var singleItem = (SelectionItem)item.Clone();
                                    // With a one-character prefix the matched folder itself is
                                    // selected and the relative part is ignored; otherwise the
                                    // relative part is appended to it.
                                    singleItem.ItemPath = directoryName.Length == 1 ? dir : fileSystem.Path.Combine(dir, relativePath);
                                    AddToSelection(fileSystem, result, singleItem);
                                }
                            }
                        }
                        else
                        {
                            // Plain entries are resolved against appPath and made absolute, so
                            // "..\Shared" points to a folder beside the install folder.
                            item.ItemPath = fileSystem.Path.GetFullPath(fileSystem.Path.Combine(appPath, item.ItemPath));
                            AddToSelection(fileSystem, result, item);
                        }
                    }
                }
            }

            return result;
        }

        private static void AddToSelection(IFileSystem filesystem, List<ISelectionItem> selection, SelectionItem item)
        {
            // An entry whose folder does not exist is dropped without notice.
            if (filesystem.Directory.Exists(true, item.ItemPath))
            {
                item.ItemPath = item.ItemPath.NormalizePath();
                selection.Add(item);
            }
        }

        /// <summary>
        /// Runs a full detection on every call while holding the lock, so concurrent callers wait.
        /// A null result keeps the previous cache, while a successful but empty result replaces it
        /// and returns false.
        /// </summary>
        public static bool HasGroupItems(IFileSystem fileSystem)
        {
            lock (_sync)
            {
                _applications = GetApplicationsWithDll(fileSystem) ?? _applications;

                return _applications != null && _applications.Any();
            }
        }

        private static List<SageApplication> GetApplicationsWithDll(IFileSystem fileSystem)
        {
            // If this key is absent from the 32-bit registry view, detection stops here without
            // starting the helper process.
            using (var localMachineX32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (var installs = localMachineX32.OpenSubKey(@"SOFTWARE\Grupo SP"))
                {
                    if (installs == null)
                        return null;
                }
            }

            var wrapper = new Win32Wrapper();
            string result;
            try
            {
                // Any failure to start or talk to the helper gives no result, and an empty reply
                // also ends in null below.
                result = wrapper.CallWrapper("SageSpain");
            }
            catch
            {
                return null;
            }

            if (!string.IsNullOrEmpty(result))
            {
                // The reply must be well-formed XML; a parse error is not caught here and reaches
                // HasGroupItems.
                var doc = XDocument.Parse(result);
                var applications = new List<SageApplication>();
                foreach (var app in doc.Descendants("Application"))
                {
                    var appTitle = app.Element("SPPGApplicationTitle")?.Value;
                    var fullPath = app.Element("FullPath")?.Value;
                    // The folder's executables are inspected only when FullPath names an existing
                    // directory; otherwise appName stays null and the entry is skipped.
                    var appName = !string.IsNullOrEmpty(fullPath) && fileSystem.Directory.Exists(false, fullPath) ? FindApplication(fullPath, fileSystem) : null;
                    if (!string.IsNullOrEmpty(appTitle) && !string.IsNullOrEmpty(fullPath) && !string.IsNullOrEmpty(appName))
                    {
                        var application = new SageApplication()
                        {
                            Title = appTitle,
                            Name = appName,
                            Path = fullPath.NormalizePath()
                        };

                        applications.Add(application);
                    }
                }

                // May be empty when no entry qualifies, and HasGroupItems then stores an empty
                // cache.
                return applications;
            }

            return null;
        }

        private static string FindApplication(string appPath, IFileSystem fileSystem)
        {
            // File names are compared in lower case, so case on disk does not matter. Checks run
            // in order and the first match wins, so a folder holding both gestion.exe and
            // nominas.exe gets the second name.
            var files = fileSystem.Directory.GetFiles(appPath).Select(f => fileSystem.Path.GetFileName(f).ToLower()).ToList();
            if (files != null)
            {
                if (files.Contains("contabilidad.exe") || files.Contains("contaplw.exe"))
                {
                    return "SP ContaPlus";
                }
                else if (files.Contains("gestion.exe") || files.Contains("gestionw.exe"))
                {
                    return "SP FacturaPlus";
                }
                else if (files.Contains("nominas.exe") || files.Contains("nominaplus.exe"))
                {
                    return "SP NominaPlus";
                }
            }

            // An empty name means the folder was not recognised, and GetApplicationsWithDll skips
            // such entries.
            return string.Empty;
        }
    }
}
