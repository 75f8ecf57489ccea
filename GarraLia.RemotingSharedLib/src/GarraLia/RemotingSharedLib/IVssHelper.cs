/*
 * Contract for work with the Volume Shadow Copy Service. CreateSnapshot takes the writers,
 * components and volumes to cover, reads go through OpenRead or OpenBackupRead, and
 * ReleaseSnapshot ends the snapshot and returns VssBackupMetadata. That metadata list has the type
 * that PrepareRestoreComponents accepts, and EndRestore closes a restore. Server group helpers
 * list and check VSS components under a path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.RemotingSharedLib.Business.IOSystem;

namespace GarraLia.RemotingSharedLib
{
    public interface IVssHelper
    {
        /// <summary>
        /// Creates a new snapshot
        /// </summary>
        /// <param name="writers">Guid list of the writers that we allow to backup</param>
        /// <param name="components">List of components that will be created</param>
        void CreateSnapshot(IEnumerable<Guid> writers, IEnumerable<VssSelectedComponent> components, IEnumerable<string> bareMetalVolumes, IEnumerable<string> localVolumes);
        List<VssBackupMetadata> ReleaseSnapshot(bool succeeded);
        /// <summary>
        /// Each of these returns a Stream that the caller disposes.
        /// </summary>
        Stream OpenRead(string localPath);
        Stream OpenBackupRead(string localPath);
        IEnumerable<VssSelectedComponent> GetComponents(IList<Guid> writerGuids);
        IEnumerable<VssSelectedComponent> GetComponents(Guid writerGuids);
        void PrepareRestoreComponents(IList<VssBackupMetadata> xmlDoc, IList<string> toRestoreComponentList);
        string GetVolumeVss(string volumename);

        IEnumerable<GroupItem> GetGroupItemsForServer(string path, IList<string> paths);
        void CheckVssComponentsForServer(string componentPath, string virtualPath, IList<string> paths, IList<VssSelectedComponent> components, List<string> excludedVirtualPath);

        bool HasGroupItems(string p);
        NtfsUsnInfo GetLastUsn(string driveletter);

        void EndRestore(bool succeeded);
        void ReleaseVssComponents();
    }
}
