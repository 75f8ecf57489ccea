/*
 * Finds installed Sage programs and turns them into selectable groups under "SageSpain".
 * HasGroupItems refreshes a static cache: it checks for a 32-bit registry key, asks the
 * Win32Wrapper helper for XML describing applications, and keeps only folders whose executables it
 * recognises. GetApplications reads a copy of that cache under the same lock, so it returns
 * nothing until a scan has filled the cache. Each group's selection comes from an embedded JSON
 * resource named after the product. Relative and wildcard entries are resolved against the install
 * folder and kept only when the directory exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using GarroTia.IOSystem.GroupSystem;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.Utils.Extensions.Core;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Win32;
using Newtonsoft.Json;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.IOSystem.GroupSystem.Sage
{
    /// <summary>
    /// One detected install: Title comes from the helper's XML, Name is a product name returned by
    /// FindApplication, and Path is the normalised install folder.
    /// </summary>
    class SageApplication
    {
        public string Title { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
    }

    /// <summary>
    /// Shape of the embedded JSON resource that CreateSelection deserialises.
    /// </summary>
    class SageSelection
    {
        public string Name { get; set; }
        public List<SelectionItem> SelectionItems { get; set; }
    }
    class SageHelper
    {
        /// <summary>
        /// Cache shared across threads and written only inside the lock in HasGroupItems; it stays
        /// null until a scan succeeds.
        /// </summary>
        private static volatile List<SageApplication> _applications;
        private static readonly object _sync = new object();

        /// <summary>
        /// Yields groups only when the path is at most one segment deep (the SageSpain level
        /// itself); deeper paths yield nothing. The lock is taken when enumeration starts, and the
        /// cache is copied so a concurrent refresh does not disturb the loop.
        /// </summary>
        public static IEnumerable<GroupItem> GetApplications(IApplicationPreferences preferences, string path,
            IList<string> paths)
        {
            List<SageApplication> applications;

            lock (_sync)
            {
                applications = _applications?.ToList();
            }

            if (paths.Count <= 1)
            {
                if (applications == null)
                {
                    yield break;
                }

                foreach (var application in applications)
                {
                    var group = CreateGroup(application);
                    if (group != null)
                    {
                        yield return group;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null, which the caller skips, when the path is empty or the name is not one of
        /// the three products. The regex only removes an "\exe\" segment that has a separator on
        /// both sides, so a path ending in "\EXE" is unchanged.
        /// </summary>
        private static GroupItem CreateGroup(SageApplication application)
        {
            if (!string.IsNullOrEmpty(application.Path))
            {
                var appPath = Regex.Replace(application.Path, @"\\exe\\", @"\", RegexOptions.IgnoreCase);

                if (application.Name == "SP ContaPlus" || application.Name == "SP FacturaPlus" || application.Name == "SP NominaPlus")
                {
                    return new GroupItem
                    {
                        Name = $"{application.Title} ({appPath.GetDirectoryName()})",
                        SelectionState = SelectionItemState.NotSelected,
                        VirtualPath =
                            $"SageSpain\\{application.Name} [{application.Path.Replace("\\", "|")}]",
                        Selection = CreateSelection(application.Name, application.Path)
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// The resource name is built from appName, so a product with no embedded JSON gets an
        /// empty selection. Each JSON item is either a wildcard pattern or a path relative to
        /// appPath.
        /// </summary>
        private static List<ISelectionItem> CreateSelection(string appName, string appPath)
        {
            var selection = new List<ISelectionItem>();
            var resourceName = $"GarroTia.IOSystem.GroupSystem.Sage.{appName}.json";
            var stream = Assembly.GetAssembly(typeof(SageHelper)).GetManifestResourceStream(resourceName);
            if (stream != null)
            {
                using (var sr = new StreamReader(stream))
                {
                    var selectionObj = JsonConvert.DeserializeObject<SageSelection>(sr.ReadToEnd());
                    var fs = ServiceLocator.Current.GetInstance<IFileSystem>();
                    foreach (var item in selectionObj.SelectionItems)
                    {
                        #region dinamic selection
                        if (item.ItemPath.Contains("*"))
                        {
                            // client with product in subpath + dinamic path
                            // ContaPlus, for example:
                            // base: C:\Program Files (x86)\Contaplus\V0\EXE
                            // item: "..\*\DAta"

                            var indexWildCard = item.ItemPath.IndexOf("*");
                            var lookFolder = appPath;
                            // Trace for "..\*\DAta": the star is at index 3, so wildCard is "..\"
                            // and folder is "DAta" after TrimStart; the prefix then becomes "" and
                            // the search moves to appPath's parent, so every subfolder there gets
                            // "\DAta" appended. A star at index 0 makes wildCard the whole item
                            // path and folder empty.
                            var wildCard = indexWildCard > 0 ? item.ItemPath.Substring(0, indexWildCard) : item.ItemPath;
                            var folder = indexWildCard > 0 ? item.ItemPath.Substring(indexWildCard + 1).TrimStart(Path.DirectorySeparatorChar) : "";
                            if (wildCard.StartsWith("..\\"))
                            {
                                wildCard = wildCard.Substring(3); //remove '..\'
                                lookFolder = appPath.GetParentDirectory();
                            }
                            var dirs = fs.Directory.GetDirectories(true, lookFolder, $"{wildCard}*");
                            // Skips a directory whose name equals the prefix itself, compared
                            // case-insensitively.
                            foreach (var dir in dirs.Where(n => string.Compare(n.GetDirectoryName(), wildCard, StringComparison.OrdinalIgnoreCase) != 0))
                            {
                                // duplicate
                                var dynamicItem = (SelectionItem)item.Clone();
                                // A one-character prefix uses the matched directory itself;
                                // otherwise the text after the star is appended.
                                dynamicItem.ItemPath = wildCard.Length == 1 ? dir : fs.Path.Combine(dir, folder);
                                AddToSelection(fs, selection, dynamicItem);
                            }
                        }
                        else
                        {
                            // A non-wildcard entry is combined with appPath and turned into a full
                            // path; this changes the deserialised item in place.
                            item.ItemPath = fs.Path.GetFullPath(fs.Path.Combine(appPath, item.ItemPath));
                            AddToSelection(fs, selection, item);
                        }
                        #endregion
                    }
                }
            }
            return selection;
        }

        /// <summary>
        /// Only directories that exist are added, after normalising their path; missing ones are
        /// dropped without notice.
        /// </summary>
        private static void AddToSelection(IFileSystem filesystem, List<ISelectionItem> selection, SelectionItem item)
        {
            if (filesystem.Directory.Exists(true, item.ItemPath))
            {
                item.ItemPath = item.ItemPath.NormalizePath();
                selection.Add(item);
            }
        }

        /// <summary>
        /// Rescans on every call while holding the lock, so concurrent callers wait while the
        /// helper process runs. A scan that returns null keeps the previous cache, but an empty
        /// list replaces it and makes the result false.
        /// </summary>
        public static bool HasGroupItems(IApplicationPreferences preferences)
        {
            lock (_sync)
            {
                _applications = GetApplicationsWithDll() ?? _applications;
                return _applications?.Any() == true;
            }

        }

        /// <summary>
        /// Returns null when the registry key is absent, the helper cannot be started, or the reply
        /// is empty; otherwise it returns a list, which may be empty.
        /// </summary>
        private static List<SageApplication> GetApplicationsWithDll()
        {
            // The registry key only gates the scan; both keys are closed again before the helper
            // is started.
            using (var key32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var grupoSPKey = key32.OpenSubKey("SOFTWARE\\Grupo SP"))
                if (grupoSPKey == null)
                    return null;

            var w32Wrapper = new Win32Wrapper();
            string response;
            try
            {
                // A launch failure returns null, so HasGroupItems keeps its old cache. Pipe errors
                // do not reach this catch, because GetResponse returns "" for them.
                response = w32Wrapper.CallWrapper("SageSpain");
            }
            catch
            {
                //missed file or .net32bit not installed
                return null;
            }

            if (!string.IsNullOrEmpty(response))
            {
                // Parse is not guarded, so a non-empty reply that is not valid XML throws out of
                // HasGroupItems.
                var xDocument = System.Xml.Linq.XDocument.Parse(response);
                var applications = new List<SageApplication>();
                foreach (var element in xDocument.Descendants("Application"))
                {
                    // Every Application element anywhere in the reply is read; it is kept only
                    // with a title, a path and a recognised executable. FindApplication handles a
                    // null path on its own.
                    var title = element.Element("SPPGApplicationTitle")?.Value;
                    var path = element.Element("FullPath")?.Value;
                    var app = FindApplication(path);
                    if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(app))
                    {
                        var application = new SageApplication()
                        {
                            Title = title,
                            Name = app,
                            Path = path.NormalizePath()
                        };
                        applications.Add(application);
                    }
                }

                return applications;
            }
            return null;
        }

        /// <summary>
        /// Builds the same list from the registry. It walks each vendor and application subkey,
        /// reads Titulo, Descripcion and Aplicacion01\Ruta, keeps the executable's folder only when
        /// the file exists, and prefixes the name with "SP ". It returns null when nothing is
        /// found.
        /// </summary>
        private static List<SageApplication> GetApplicationWithRegistry()
        {
            var fs = ServiceLocator.Current.GetInstance<IFileSystem>();
            var applications = new List<SageApplication>();
            using (var key32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var grupoSPKey = key32.OpenSubKey("SOFTWARE\\Grupo SP"))
            {
                foreach (var name in grupoSPKey.GetSubKeyNames())
                {
                    using (var vendorSubKey = grupoSPKey.OpenSubKey(name))
                    {
                        foreach (var applicationSubKeyName in vendorSubKey.GetSubKeyNames())
                        {
                            var title = string.Empty;
                            var path = string.Empty;
                            var appName = string.Empty;
                            using (var applicationSubKey = vendorSubKey.OpenSubKey(applicationSubKeyName))
                            {
                                if (applicationSubKey != null)
                                {
                                    title = (string)applicationSubKey.GetValue("Titulo");
                                    appName = (string)applicationSubKey.GetValue("Descripcion");
                                    using (var subApplicationSubKey = applicationSubKey.OpenSubKey("Aplicacion01"))
                                    {
                                        // The null-conditional call with an empty default covers a
                                        // missing Aplicacion01 subkey.
                                        var fullpath = (string)subApplicationSubKey?.GetValue("Ruta", string.Empty);
                                        if (!string.IsNullOrEmpty(fullpath) && fs.File.Exists(false, fullpath))
                                        {
                                            path = fs.Path.GetDirectoryName(fullpath);
                                        }
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(title) &&
                                !string.IsNullOrEmpty(path) &&
                                !string.IsNullOrEmpty(appName))
                            {
                                applications.Add(new SageApplication()
                                {
                                    Title = title,
                                    Name = $"SP {appName}",
                                    Path = path
                                });
                            }
                        }
                    }
                }
            }

            return applications.Count > 0 ? applications : null;
        }

        /// <summary>
        /// Identifies the product from executable names in the folder, compared in lower case.
        /// ContaPlus is tested first, then FacturaPlus, then NominaPlus, so the first match wins
        /// when several are present. Returns "" when the folder is missing or nothing matches.
        /// </summary>
        private static string FindApplication(string appPath)
        {
            var fs = ServiceLocator.Current.GetInstance<IFileSystem>();
            if (string.IsNullOrEmpty(appPath) || !fs.Directory.Exists(false, appPath))
                return string.Empty;
            var files = fs.Directory.GetFiles(appPath).Select(f => fs.Path.GetFileName(f).ToLower()).ToList();

            if (files != null)
            {
                if (files.Contains("contabilidad.exe") || files.Contains("contaplw.exe"))
                    return "SP ContaPlus";
                if (files.Contains("gestion.exe") || files.Contains("gestionw.exe"))
                    return "SP FacturaPlus";
                if (files.Contains("nominas.exe") || files.Contains("nominaplus.exe"))
                    return "SP NominaPlus";
            }

            return string.Empty;
        }
    }
}
