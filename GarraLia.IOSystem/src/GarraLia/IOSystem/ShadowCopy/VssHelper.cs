/*
 * Runs one process-wide volume shadow copy session for backup and restore, and lays the components
 * of server writers out as a browsable tree of group items. CreateSnapshot builds the client,
 * keeps only the local volumes it supports, records their starting USN and takes the snapshot.
 * While that client exists, OpenRead, OpenBackupRead and GetVssLongPath redirect live paths into
 * snapshot roots. ReleaseSnapshot or EndRestore disposes the client and clears it, which turns
 * IsAvailable off again. The client is static and shared by every instance, while the component
 * cache is per instance and guarded by a static lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alphaleonis.Win32.Filesystem;
using Alphaleonis.Win32.Vss;
using GarraLia.IOSystem.FileSystem;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Service;
using Unity;
using GarraLia.Utils.Extensions.Core;
using Stream = System.IO.Stream;

namespace GarraLia.IOSystem.ShadowCopy
{
    public class VssHelper : RemotingSharedLib.IVssHelper
    {
        private static readonly IUIHost Host = new NLogHost();

        /// <summary>
        /// HRESULT form of Win32 error 32; unchecked is needed because the value is above
        /// int.MaxValue. OpenRead and OpenBackupRead compare against it to decide whether to retry
        /// through a junction-free path.
        /// </summary>
        private const int ErrorSharingViolation = unchecked((int)0x80070020);

        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Each key is a top-level virtual folder name, matched with PathEquals. Its list holds the
        /// writer ids whose components appear under that folder. Hyper-V lists two writers, so its
        /// components come from both and take the Hyper-V layout.
        /// </summary>
        private static readonly Dictionary<string, List<Guid>> ServersDictionary = new Dictionary<string, List<Guid>>
            {
                {"SQLServer Express", new List<Guid> {VssWriters.MSDE}},
                {"SQLServer", new List<Guid> {VssWriters.SqlServer}},
                {"Microsoft Exchange", new List<Guid> {VssWriters.MicrosoftExchange}},
                {"Hyper-V", new List<Guid> {VssWriters.HyperV, VssWriters.ClusterSharedVolume}}
            };

        /// <summary>
        /// Static, so one session is shared by all instances. IsAvailable is only a null check on
        /// this field, so setting it to null is what ends a session.
        /// </summary>
        private static GarroTiaVssClient _vssClient;
        private static object locker = new object();
        /// <summary>
        /// Supported local volumes of the current snapshot, used as path prefixes by
        /// PresentInSnapshot; null outside a session.
        /// </summary>
        private static IList<string> _snapshotedVolumes;

        public ServiceCommon.SystemIO.IFileSystem FileSystem => Container.Resolve<ServiceCommon.SystemIO.IFileSystem>();

        /// <summary>
        /// Cache filled by GetComponents(Guid) only when no session exists; ReleaseVssComponents
        /// clears it so the next call rebuilds it.
        /// </summary>
        private Dictionary<Guid, IEnumerable<VssSelectedComponent>> _components;
        public static bool IsAvailable => _vssClient != null;

        /// <summary>
        /// Case-insensitive prefix test, so with "C:\" snapshotted, "c:\data\a.txt" is reported as
        /// present.
        /// </summary>
        public static bool PresentInSnapshot(string path)
        {
            return IsAvailable && _snapshotedVolumes != null && _snapshotedVolumes.Any(v =>
                           path.StartsWith(v, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Any session still open is released as failed before a new client replaces it, so two
        /// snapshots never coexist.
        /// </summary>
        public void CreateSnapshot(IEnumerable<Guid> writers, IEnumerable<VssSelectedComponent> components, IEnumerable<string> bareMetalVolumes, IEnumerable<string> localVolumes)
        {
            if (IsAvailable)
            {//already created, free it first

                ReleaseSnapshot(false);
            }
            // The event log listener spans the whole creation sequence and is disposed whether it
            // completes or throws.
            using (new EventLogListener(Host, "Application"))
                try
                {
                    _vssClient = new GarroTiaVssClient(Host);
                    _vssClient.Initialize();
                    // Only local volumes the client reports as supported are kept here; the
                    // bare-metal volumes are added afterwards by Union without that filter, and
                    // Union drops duplicates.
                    _snapshotedVolumes = GetSupportedVolumes(localVolumes);
                    if (_snapshotedVolumes.Any())
                        _vssClient.Host.WriteLine("Supported volumes : {0}", _snapshotedVolumes.Aggregate((c, n) => c + ", " + n));
                    var volumes = _vssClient.GetSnapshotVolume(_snapshotedVolumes, true)
                        .Union(bareMetalVolumes).ToList();
                    _vssClient.DisableSystemWriter();
                    // The starting USN is read on the supported volumes before the snapshot is
                    // taken; GetLastUsn later reads the matching value.
                    _vssClient.GetInitUsn(_snapshotedVolumes);
                    _vssClient.CreateSnapshot(writers, volumes, components);
                }
                catch
                {
                    // Clearing the static field makes IsAvailable false, so path redirection falls
                    // back to live paths after a failed creation.
                    _vssClient = null;
                    throw;
                }
        }

        /// <summary>
        /// Returns the metadata produced by RemoveSnapshot, or an empty list when no session
        /// exists. The finally block disposes and clears the static state even if removal throws,
        /// so a later CreateSnapshot starts fresh.
        /// </summary>
        public List<VssBackupMetadata> ReleaseSnapshot(bool succeeded)
        {
            List<VssBackupMetadata> result;

            if (IsAvailable)
            {
                try
                {
                    result = _vssClient.RemoveSnapshot(succeeded);
                }
                finally
                {
                    _vssClient.Dispose();
                    _vssClient = null;
                    _snapshotedVolumes = null;
                }
            }
            else return new List<VssBackupMetadata>();
            return result;
        }

        public void ReleaseVssComponents() => _components = null;

        /// <summary>
        /// A whole volume is opened raw through its snapshot device path, and anything else is
        /// opened as a file under the snapshot root. On failure, only a sharing violation on a
        /// supported volume gets one retry after junction removal; every other error is rethrown
        /// unchanged.
        /// </summary>
        public Stream OpenRead(string localPath)
        {
            try
            {
                if (Volume.IsVolume(localPath.NormalizePath()))
                {
                    var volumePath = GetVolumeVss(localPath);
                    Host.WriteLine("Open volume in shadow copy snapshot : {0}", volumePath);
                    return Volume.Open(volumePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                }

                return File.OpenRead(GetVssLongPath(localPath));
            }
            catch (Exception ex)
            {
                if (HRResultException.GetHResultForException(ex) == ErrorSharingViolation &&
                    IsAvailable && _vssClient.IsVolumeSupported(Path.GetPathRoot(localPath)))
                {
                    var newPath = string.Empty;
                    // RemoveJunction returns false when it finds no junction to resolve, and then
                    // the original exception is rethrown.
                    if (JunctionPoint.RemoveJunction(localPath, ref newPath))
                    {
                        Host.WriteWarning("Path contains junction, transform path '{0}' into '{1}'", localPath, newPath);
                        return File.OpenRead(GetVssLongPath(newPath));
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Same redirection and junction retry as OpenRead, but opens the file with backup
        /// semantics and never treats the path as a raw volume.
        /// </summary>
        public Stream OpenBackupRead(string localPath)
        {
            try
            {
                return File.OpenBackupRead(GetVssLongPath(localPath));
            }
            catch (Exception ex)
            {
                if (HRResultException.GetHResultForException(ex) == ErrorSharingViolation &&
                    IsAvailable && _vssClient.IsVolumeSupported(Path.GetPathRoot(localPath)))
                {
                    var newPath = string.Empty;
                    if (JunctionPoint.RemoveJunction(localPath, ref newPath))
                    {
                        Host.WriteWarning("Path contains junction, transform path '{0}' into '{1}'", localPath, newPath);
                        return File.OpenBackupRead(GetVssLongPath(newPath));
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// When the client matches a snapshot, the matched prefix is swapped for the snapshot root.
        /// With prefix "C:\" and root R, "C:\data\a.txt" becomes Path.Combine(R, "data\a.txt"). A
        /// match with an empty root is logged and falls back to the live long path, as does having
        /// no session.
        /// </summary>
        public static string GetVssLongPath(string localPath)
        {
            if (IsAvailable && _vssClient.GetSnapshotRoot(localPath, out var prefix, out var snapshotRoot))
            {
                if (string.IsNullOrEmpty(snapshotRoot))
                {
                    Host.WriteError("Cannot find snapshot for path '" + localPath + "'");
                    return Path.GetLongPath(localPath);
                }

                return Path.Combine(snapshotRoot, localPath.Substring(prefix.Length));
            }

            return Path.GetLongPath(localPath);
        }

        /// <summary>
        /// A trailing separator is added before the volume test. The input comes back unchanged
        /// when no session exists or it is not a volume.
        /// </summary>
        public string GetVolumeVss(string volumename)
        {
            if (_vssClient != null && Volume.IsVolume(volumename.EnsureEndsWith(Path.DirectorySeparatorChar)))
            {
                return _vssClient.QueryVolumeLongPath(volumename);
            }

            return volumename;
        }

        /// <summary>
        /// Writer ids in braces ("{guid}") for allowed writers that report at least one component;
        /// reads the session client, so it needs an open session.
        /// </summary>
        private static IEnumerable<string> IncludedWriters => from writer in _vssClient.BackComponents.WriterMetadata
                                                               where VssWriters.AllowedWriters.Contains(writer.WriterId) && writer.Components.Count > 0
                                                               select FormatGuid(writer.WriterId);

        /// <summary>
        /// Dereferences the static client, so it is called only after CreateSnapshot has assigned
        /// it.
        /// </summary>
        private static IList<string> GetSupportedVolumes(IEnumerable<string> localDrives)
            => (from drive in localDrives
                where _vssClient.IsVolumeSupported(drive)
                select drive).ToList();

        private static string FormatGuid(Guid guid) => $"{{{guid}}}";
        /// <summary>
        /// True only when the path equals a server key and at least one of that server's components
        /// is selectable. Without a session, this can start a temporary client to gather metadata.
        /// </summary>
        public bool HasGroupItems(string path)
        {
            foreach (var kv in ServersDictionary)
            {
                if (path.PathEquals(kv.Key))
                {
                    return GetComponents(kv.Value).Any(comp => comp.Selectable);
                }
            }
            return false;
        }

        /// <summary>
        /// Null when no session is open.
        /// </summary>
        public NtfsUsnInfo GetLastUsn(string driveletter)
        {
            return _vssClient?.GetLastUsn(driveletter);
        }

        /// <summary>
        /// The paths list holds the segments below virtualPath. An empty list yields one folder per
        /// server key. Otherwise the first segment picks the server, and the rest descend into it,
        /// so ["SQLServer", "B"] looks for "B" inside the SQL Server writer's components.
        /// </summary>
        public IEnumerable<GroupItem> GetGroupItemsForServer(string virtualPath, IList<string> paths)
        {
            foreach (var serverPair in ServersDictionary)
            {
                if (paths.Any())
                {
                    if (paths.First().PathEquals(serverPair.Key))
                    {
                        foreach (var layer1Item in GetGroupItemsForServer(virtualPath, paths.Skip(1).ToList(), serverPair.Value))
                            yield return layer1Item;
                    }
                }
                else
                {
                    yield return new GroupItem(serverPair.Key, Path.Combine(virtualPath, serverPair.Key));
                }
            }
        }

        /// <summary>
        /// Components are first linked into a parent/child tree, and an empty tree yields nothing.
        /// Hyper-V and cluster shared volume writers use the caption-based layout; all others use
        /// the logical-path layout.
        /// </summary>
        private IEnumerable<GroupItem> GetGroupItemsForServer(string virtualPath, IList<string> paths, List<Guid> serverGuid)
        {
            var components = GetComponents(serverGuid);
            var prepared = PrepareChildren(components);
            

            if (!prepared.Any())
                yield break;

            if (serverGuid.Contains(VssWriters.HyperV) || serverGuid.Contains(VssWriters.ClusterSharedVolume))
            {
                foreach (var item in GetHyperVGroupItems(virtualPath, paths, prepared)) yield return item;
            }
            else
            {
                foreach (var item in GetOtherServerGroupItems(virtualPath, paths, prepared)) yield return item;
            }


        }

        /// <summary>
        /// At the first layer, each root component is named by the last segment of its LogicalPath,
        /// or by ComponentName when that is blank. "A\B" gives "B", and the HashSet merges roots
        /// that share a name. Deeper layers are collected into a list first, because the recursive
        /// lambda cannot yield.
        /// </summary>
        private IEnumerable<GroupItem> GetOtherServerGroupItems(string virtualPath, IList<string> paths, List<VssSelectedComponent> components)
        {
            var items = new List<GroupItem>();
            if (!paths.Any())
            {
                //compute path for first layer
                //add components from first layer
                var set = components.Select(p =>
                    {
                        var level = p.LogicalPath.Split(Path.DirectorySeparatorChar.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
                        return string.IsNullOrWhiteSpace(level) ? p.ComponentName : level;
                    })
                    .ToHashSet();
                foreach (var item in set)
                {
                    yield return new GroupItem(item, Path.Combine(virtualPath, item));
                }
            }
            else
            {
                //get items from second layer
                Action<VssSelectedComponent, string, IList<string>> getGroups = null;
                // Drops non-selectable components and components whose name differs from the next
                // segment. When no segments remain, the component becomes a leaf item with its
                // file selections; otherwise each child is tried with one segment consumed.
                getGroups = (gitem, gvpath, gpaths) =>
                {
                    if (!gitem.Selectable || gpaths.Any() && !gpaths.First().PathEquals(gitem.ComponentName))
                        return;
                    gvpath = Path.Combine(gvpath, gitem.ComponentName);
                    if (!gpaths.Any())
                    {
                        items.Add(new GroupItem(gitem.Caption, gvpath)
                        {
                            Selection = GetSelections(gitem),
                            ComponentFullPath = gitem.GetFullPath()
                        });
                    }
                    else
                        gitem.Children.ForEach(p => getGroups(p, gvpath, gpaths.Skip(1).ToArray()));
                };

                // With paths ["B"], a root under level "B" is passed to getGroups with no segments
                // left, and becomes an item at virtualPath\B\ComponentName. With ["B", "comp"], a
                // root named "comp" instead yields each selectable child at
                // virtualPath\B\comp\childName.
                components.ForEach(p =>
                        {
                            var currentLevel = p.LogicalPath.Split(Path.DirectorySeparatorChar.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
                            if (string.IsNullOrWhiteSpace(currentLevel))
                            {
                                currentLevel = p.ComponentName;
                            }

                            if (!paths.Any() || paths.First().PathEquals(currentLevel))

                                getGroups(p, Path.Combine(virtualPath, currentLevel), paths.Skip(1).ToArray());
                        }
                    );

                foreach (var groupItem in items)
                {
                    yield return groupItem;
                }
            }
        }


        /// <summary>
        /// Hyper-V components are shown only as one flat layer named by the last Caption segment;
        /// any deeper path yields nothing.
        /// </summary>
        private IEnumerable<GroupItem> GetHyperVGroupItems(string virtualPath, IList<string> paths,
            List<VssSelectedComponent> components)
        {
            if (!paths.Any())
            {
                foreach (var component in components)
                {
                    var lastOrDefault = component.Caption.Split(Path.DirectorySeparatorChar.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
                    yield return new GroupItem(lastOrDefault, Path.Combine(virtualPath, lastOrDefault))
                    {
                        Selection = GetSelections(component),
                        ComponentFullPath = component.GetFullPath()
                    };
                }
            }
        }

        /// <summary>
        /// Turns a component's file specs into selection items. A spec containing a character from
        /// Jockers becomes its directory plus a wildcard name filter. "C:\db\*.mdf" and
        /// "C:\db\*.ldf" merge into one item "C:\db" with the filters "*.mdf" and "*.ldf". A spec
        /// whose path does not exist is added without filters or normalization. Selections of
        /// non-selectable children are appended recursively, so they travel with their selectable
        /// parent.
        /// </summary>
        private List<ISelectionItem> GetSelections(VssSelectedComponent gitem)
        {
            var selectionItems = new List<ISelectionItem>();
            foreach (var file in gitem.Files.Where(p => !string.IsNullOrWhiteSpace(p)))
            {
                var containsJocker = file.IndexOfAny(SharedConstants.IOSystem.Jockers) >= 0;
                var itemPath = containsJocker ? FileSystem.Path.GetDirectoryName(RemoveJocker(file)) : file;
                var fileinfo = FileSystem.GetFolderInfo(true, itemPath);
                var onlyfilter = new FileFilter
                {
                    Exclude = false,
                    Criteria = FilterCriteria.Name.ToString(),
                    Operator = "MatchesWildcard",
                    FreeTextOperand = true,
                    Operand = FileSystem.Path.GetFileName(file)
                };
                // Matching is on the directory path, so a plain spec for a path already present
                // adds nothing, and a wildcard spec only adds its filter.
                var alreadyexists = selectionItems.Find(p => p.ItemPath.PathEquals(itemPath));
                if (alreadyexists != null)
                {
                    if (containsJocker)
                        alreadyexists.Filters.Add(onlyfilter);
                }
                else if (fileinfo.Exists)
                {
                    alreadyexists = new SelectionItem(itemPath.NormalizePath(), FileAttributeType.File | FileAttributeType.Directory)
                    {
                        Filters = new List<FileFilter>(),
                        State = SelectionItemState.All
                    };
                    selectionItems.Add(alreadyexists);
                    if (containsJocker)
                        alreadyexists.Filters.Add(onlyfilter);
                }
                else
                {
                    alreadyexists = new SelectionItem(itemPath, FileAttributeType.File | FileAttributeType.Directory)
                    {
                        Filters = new List<FileFilter>(),
                        State = SelectionItemState.All
                    };
                    selectionItems.Add(alreadyexists);
                }
            }
            // Depends on Children having been set by PrepareChildren; otherwise only the
            // component's own files are used.
            foreach (var item in gitem.Children.Where(p => !p.Selectable))
            {
                selectionItems.AddRange(GetSelections(item));
            }

            return selectionItems;
        }

        /// <summary>
        /// Cuts at the first Jockers character, so "C:\db\*.mdf" becomes "C:\db\"; with the
        /// character at index 0 or absent, the string is returned whole.
        /// </summary>
        private string RemoveJocker(string file)
        {
            var index = file.IndexOfAny(SharedConstants.IOSystem.Jockers);
            if (index <= 0)
            {
                return file;
            }

            return file.Substring(0, index);
        }

        /// <summary>
        /// Uses the session client when one exists. Otherwise a temporary client is initialized,
        /// the system writer disabled and writer metadata gathered before the query, and the client
        /// is disposed afterwards. Any error is logged and gives an empty sequence rather than an
        /// exception.
        /// </summary>
        public IEnumerable<VssSelectedComponent> GetComponents(IList<Guid> writerGuids)
        {
            IEnumerable<VssSelectedComponent> components;
            try
            {
                if (_vssClient != null)
                    components = _vssClient.GetComponents(writerGuids);
                else
                    using (var client = new GarroTiaVssClient(Host))
                    {
                        client.Initialize();
                        client.DisableSystemWriter();
                        client.GatherWriterMetadata();
                        components = client.GetComponents(writerGuids);
                    }
            }
            catch (Exception ex)
            {
                Host.WriteError("Cannot get Vss component list ({0})", ex.Message);
                return Enumerable.Empty<VssSelectedComponent>();
            }
            return components;
        }

        /// <summary>
        /// With a session, the client is queried directly and nothing is cached. Without one, the
        /// whole cache is built under the static lock for every allowed writer at once, and an
        /// empty cache counts as missing. An id outside the allowed writers gives an empty
        /// sequence.
        /// </summary>
        public IEnumerable<VssSelectedComponent> GetComponents(Guid writerGuid)
        {
            try
            {
                if (_vssClient != null)
                    return _vssClient.GetComponents(writerGuid, true);
                lock (locker)
                {
                    if (_components == null ||
                        !_components.Any())
                        using (var client = new GarroTiaVssClient(Host))
                        {
                            Host.WriteLine("Get Vss component list ");
                            _components = new Dictionary<Guid, IEnumerable<VssSelectedComponent>>();
                            client.Initialize();
                            client.DisableSystemWriter();
                            client.GatherWriterMetadata();
                            foreach (var guid in VssWriters.AllowedWriters)
                            {
                                _components.Add(guid, client.GetComponents(guid, true));
                            }
                        }
                    if (_components.ContainsKey(writerGuid))
                        return _components[writerGuid];
                }
            }
            catch (Exception ex)
            {
                Host.WriteError("Cannot get Vss component list ({0})", ex.Message);
            }

            return Enumerable.Empty<VssSelectedComponent>();
        }

        /// <summary>
        /// Installs the restore client in the static field, so IsAvailable is true until
        /// EndRestore. The metadata entry with an empty id supplies the initialization parameters,
        /// or null when there is none. Steps run in order: initialize, disable the system writer,
        /// gather metadata, load writer components, select the requested components, then
        /// PreRestore.
        /// </summary>
        public void PrepareRestoreComponents(IList<VssBackupMetadata> xmlDoc, IList<string> toRestoreComponentList)
        {
            try
            {
                _vssClient = new GarroTiaVssClient(Host);
                _vssClient.Initialize(VssVolumeSnapshotAttributes.None, xmlDoc.FirstOrDefault(x => x.Id == Guid.Empty)?.Parameters, true);
                _vssClient.DisableSystemWriter();
                _vssClient.GatherWriterMetadata();
                _vssClient.InitializeWriterComponentsForRestore(xmlDoc);
                _vssClient.SelectComponentsForRestore(new List<string>(), new List<string>(), toRestoreComponentList);
                _vssClient.PreRestore();
            }
            catch (Exception ex)
            {
                Host.WriteError("Cannot prepare Vss component list ({0})", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// PostRestore and disposal errors are only logged, and the client is cleared in every
        /// case.
        /// </summary>
        public void EndRestore(bool restoreOk)
        {
            try
            {
                if (_vssClient != null)
                {
                    _vssClient.PostRestore();
                    _vssClient.Dispose();
                }
            }
            catch (Exception ex)
            {
                Host.WriteError("Cannot end restore ({0})", ex.Message);
            }
            finally
            {
                _vssClient = null;
            }
        }

        /// <summary>
        /// When VSS is not requested or finds no match, the prefix becomes the path root and the
        /// snapshot root its long form. "C:\x" gives prefix "C:\" and the long path of "C:\", so
        /// callers can always do the same prefix swap.
        /// </summary>
        public static void GetSnapshotRoot(bool useVss, string path, out string prefix, out string snapshotRoot)
        {
            prefix = null;
            snapshotRoot = null;
            if (useVss && IsAvailable)
                _vssClient.GetSnapshotRoot(path, out prefix, out snapshotRoot);
            if (string.IsNullOrEmpty(prefix))
            {
                prefix = Path.GetPathRoot(path);
                snapshotRoot = Path.GetLongPath(prefix);
            }
        }
        /// <summary>
        /// Sets IsSelected on the given components, splitting them by the writer ids of each
        /// server. With no segments, every server is checked under its own key; otherwise only the
        /// server named by the first segment is checked.
        /// </summary>
        public void CheckVssComponentsForServer(string componentPath, string virtualPath, IList<string> paths, IList<VssSelectedComponent> components, List<string> excludedVirtualPath)
        {
            if (!components.Any())
            {
                return;
            }
            foreach (var server in ServersDictionary)
            {
                if (paths.Any())
                {
                    if (paths.First().PathEquals(server.Key))
                        CheckVssSubComponentsForServer(componentPath, paths.First(), paths.Skip(1).ToList(),
                         components.Where(c => server.Value.Contains(c.WriterGuid)).ToList(), excludedVirtualPath);
                }
                else
                {
                    CheckVssSubComponentsForServer(componentPath, server.Key, paths,
                         components.Where(c => server.Value.Contains(c.WriterGuid)).ToList(), excludedVirtualPath);
                }
            }
        }

        /// <summary>
        /// Builds the tree and walks it from the roots, naming each root by its LogicalPath,
        /// Caption or ComponentName. A component whose virtual path starts with componentPath
        /// becomes selected unless that path is listed in excludedVirtualPath. The root call drops
        /// one segment, and each deeper level needs another, so with zero or one segment only the
        /// roots are checked.
        /// </summary>
        private void CheckVssSubComponentsForServer(string componentPath, string virtualPath, IList<string> paths, IList<VssSelectedComponent> components, List<string> excludedVirtualPath)
        {
            if (!components.Any())
            {
                return;
            }
            var prepared = PrepareChildren(components);
            if (!prepared.Any())
                return;
            //get items from second layer
            Action<VssSelectedComponent, string, IList<string>> getGroups = null;
            getGroups = (gitem, gvpath, gpaths) =>
            {
                gvpath = Path.Combine(gvpath, gitem.ComponentName);
                if (gvpath.StartsWith(componentPath, StringComparison.OrdinalIgnoreCase))
                    gitem.IsSelected = !excludedVirtualPath.Any(e => e.PathEquals(gvpath));

                if (gpaths.Any())
                    gitem.Children.ForEach(p => getGroups(p, gvpath, gpaths.Skip(1).ToArray()));
            };
            prepared.ForEach(
                    p =>
                    {
                        var currentLevel = !string.IsNullOrEmpty(p.LogicalPath)
                            ? p.LogicalPath.Split(Path.DirectorySeparatorChar.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).LastOrDefault()
                            : p.Caption.Split(Path.DirectorySeparatorChar.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
                            if (string.IsNullOrWhiteSpace(currentLevel))
                            {
                                currentLevel = p.ComponentName;
                            }

                        var path = Path.Combine(virtualPath, currentLevel);
                            getGroups(p, path, paths.Skip(1).ToArray());
                    }
                );
        }

        /// <summary>
        /// Rebuilds every Children list from Parent references, overwriting any earlier lists.
        /// Roots are components with a null Parent. A component whose parent is not in the input is
        /// not reachable from the returned roots.
        /// </summary>
        private static List<VssSelectedComponent> PrepareChildren(IEnumerable<VssSelectedComponent> inputComponents)
        {
            Action<VssSelectedComponent> setChildren = null;
            setChildren = (parent) =>
            {
                parent.Children = inputComponents.Where(childItem => ReferenceEquals(childItem.Parent, parent)).ToList();
                parent.Children.ForEach(setChildren);
            };
            var result = inputComponents.Where(rootItem => rootItem.Parent == null).ToList();
            result.ForEach(setChildren);
            return result;
        }
    }
}
