/*
 * Extends VssClient with the steps a backup run needs around a shadow copy. It maps volumes to
 * unique names and builds VssSelectedComponent trees from writer metadata. It can disable the
 * system writer and finish or delete the latest snapshot set. It also records and looks up NTFS
 * USN positions per volume. It works through base-class state: the backup components, the latest
 * snapshot set id, and the USN dictionaries. For that reason it relies on the base client having
 * gathered metadata and created a snapshot before those members are used.
 */
namespace GarraLia.IOSystem.ShadowCopy
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Alphaleonis.Win32.Vss;

    using GarraLia.RemotingSharedLib;
    using GarraLia.RemotingSharedLib.Business.IOSystem;
    using GarraLia.RemotingSharedLib.Service;
    using GarraLia.ServiceCommon.SystemIO;
    using GarraLia.Utils.Threading;

    internal class GarroTiaVssClient : VssClient
    {
        public GarroTiaVssClient(IUIHost host)
            : base(host)
        {
        }

        public IVssBackupComponents BackComponents
        {
            get
            {
                return m_backupComponents;
            }
        }

        /// <summary>
        /// The ToList call runs all volume lookups right away, so a failing volume throws here
        /// rather than during later enumeration.
        /// </summary>
        public IEnumerable<string> GetSnapshotVolume(IList<string> volumeList, bool isBackup)
        {
            return volumeList.Select(volume => Volume.GetUniqueVolumeNameForPath(Host, volume, isBackup)).ToList();
        }

        /// <summary>
        /// Completion and deletion are attempted in that order and independently. If BackupComplete
        /// throws, the result is an empty list, but the snapshot set is still deleted. Neither
        /// failure propagates.
        /// </summary>
        public List<VssBackupMetadata> RemoveSnapshot(bool isSucceeded)
        {
            var m = new List<VssBackupMetadata>();
            try
            {
                m = BackupComplete(isSucceeded);
            }
            catch (Exception ex)
            {
                Host.WriteWarning("Backup complete failed : {0}", ex.Message);
            }

            try
            {
                DeleteSnapshotSet(m_latestSnapshotSetId);
            }
            catch (Exception ex)
            {
                Host.WriteError("Cannot delete snapshot set : {0}", ex.Message);
            }

            return m;
        }

        public void DisableSystemWriter()
        {
            if (ProcessLauncher.IsVistaOrAbove())
            {
                // Applies only when IsVistaOrAbove is true. The null-conditional skips the call
                // when no backup components exist yet.
                BackComponents?.DisableWriterClasses(new[] { VssWriters.System });
            }
        }

        /// <summary>
        /// Concatenates the per-writer results using the default old-style captions. A GUID listed
        /// twice yields its components twice.
        /// </summary>
        public IEnumerable<VssSelectedComponent> GetComponents(IList<Guid> writerGuids)
        {
            List<VssSelectedComponent> comList = new List<VssSelectedComponent>();
            foreach (var writerGuid in writerGuids)
            {
                comList.AddRange(this.GetComponents(writerGuid));
            }

            return comList;
        }

        public IEnumerable<VssSelectedComponent> GetComponents(Guid writerGuid, bool newCaption = false)
        {
            var componentList = new List<VssSelectedComponent>();

            // Only the first metadata entry with this writer id is used. An unknown writer yields
            // an empty list.
            var meta = BackComponents.WriterMetadata.FirstOrDefault(p => p.WriterId == writerGuid);
            if (meta != null)
            {
                foreach (var cmp in meta.Components)
                {
                    // Components are built in metadata order. FindParentComponent searches only
                    // those already added, so a parent appearing later in the metadata is not
                    // linked.
                    var currentCom = new VssSelectedComponent(cmp.Files.Select(GetComponentFilename))
                    {
                        Parent = FindParentComponent(cmp, componentList),
                        Caption = this.GetCaption(cmp, newCaption),
                        ComponentName = CleanName(cmp.ComponentName, meta.WriterId),
                        LogicalPath = cmp.LogicalPath,
                        WriterGuid = meta.WriterId,
                        Dependencies = cmp.Dependencies.Select(d => d.WriterId).ToList(),
                        Icon = cmp.GetIcon(),
                        Selectable = cmp.Selectable
                    };

                    componentList.Add(currentCom);
                }
            }

            return componentList;
        }

        /// <summary>
        /// Applies only to the cluster shared volume writer, which cuts the name at the first
        /// '&lt;'. For example, "Vol1&lt;abc&gt;" becomes "Vol1". A '&lt;' at index 0 leaves the
        /// name whole.
        /// </summary>
        private string CleanName(string name, Guid writerId)
        {
            if (writerId == VssWriters.ClusterSharedVolume && !string.IsNullOrEmpty(name))
            {
                int pos = name.IndexOf("<", StringComparison.Ordinal);
                if (pos > 0)
                {
                    return name.Substring(0, pos);
                }

                return name;
            }

            return name;
        }

        /// <summary>
        /// A non-empty Caption always wins. Otherwise newCaption returns just ComponentName, while
        /// the default returns, for example, LogicalPath "A" and name "B" as "A-B".
        /// </summary>
        private string GetCaption(IVssWMComponent cmp, bool newCaption = false)
        {
            if (newCaption)
            {
                if (!string.IsNullOrEmpty(cmp.Caption))
                {
                    return cmp.Caption;
                }
                return cmp.ComponentName;
            }
            else
            {
                if (!string.IsNullOrEmpty(cmp.Caption))
                {
                    return cmp.Caption;
                }
                return cmp.LogicalPath + "-" + cmp.ComponentName;
            }
        }

        /// <summary>
        /// Walks the logical path's segments from last to first and returns the first already-built
        /// component whose name matches. For "Root\Sub", it tries "Sub" and then "Root". Paths
        /// without a backslash have no parent.
        /// </summary>
        private static VssSelectedComponent FindParentComponent(IVssWMComponent component, IList<VssSelectedComponent> existingComponents)
        {
            if (component.LogicalPath != null && component.LogicalPath.Contains("\\"))
            {
                return
                    component.LogicalPath.Split(new[] { '\\' })
                        .Reverse()
                        .Select(name => existingComponents.FirstOrDefault(c => c.ComponentName == name))
                        .FirstOrDefault(parent => parent != null);
            }
            return null;
        }

        private string GetComponentFilename(VssWMFileDescriptor fileDescriptor)
        {
            // The expanded descriptor path is joined with its file specification, which may be a
            // wildcard pattern.
            return Path.Combine(Environment.ExpandEnvironmentVariables(fileDescriptor.Path), fileDescriptor.FileSpecification);
        }

        /// <summary>
        /// The drive is first mapped through GetSnapshotRoot, and the resulting relative path is
        /// the lookup key. A missing key gives null, not an exception.
        /// </summary>
        public NtfsUsnInfo GetLastUsn(string driveletter)
        {
            string shadowRoot;
            string relativePath;
            GetSnapshotRoot(driveletter, out shadowRoot, out relativePath);

            if (_lastUsn.ContainsKey(relativePath))
            {
                return _lastUsn[relativePath];
            }

            return null;
        }

        /// <summary>
        /// Stores each volume's current NextUsn under the drive string exactly as passed. A volume
        /// whose journal query does not succeed gets no entry. An exception is logged, and the loop
        /// moves on to the next volume.
        /// </summary>
        public void GetInitUsn(IList<string> snapshotedVolumes)
        {
            foreach (var drive in snapshotedVolumes)
            {
                try
                {
                    using (var ntfsUsnJournal = new NtfsChangeJournal.NtfsUsnJournal(drive))
                    {
                        var testData = new NtfsChangeJournal.Win32Api.USN_JOURNAL_DATA();
                        if (ntfsUsnJournal.GetUsnJournalState(ref testData) == UsnJournalReturnCode.USN_JOURNAL_SUCCESS)
                        {
                            _usnBeforeSnapshot[drive] = testData.NextUsn;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Host.WriteError("Cannot find USN for drive {0}, {1}", drive, ex.Message);
                }
            }
        }
    }
}
