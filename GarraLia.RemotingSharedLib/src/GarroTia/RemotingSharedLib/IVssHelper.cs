/*
 * Declares the Volume Shadow Copy helper used for backup and restore. CreateSnapshot takes the
 * selected writers, components and volumes, and GetStream opens a file by its local path.
 * ReleaseSnapshot returns a list of VssBackupMetadata, the same type that PrepareRestoreComponents
 * takes, which links the backup phase to the restore phase.
 */
using System.Collections.Generic;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Service;
using System;
using System.IO;

namespace GarroTia.RemotingSharedLib
{
    public interface IVssHelper
    {
        void CreateSnapshot(IEnumerable<Guid> writers, IEnumerable<VssSelectedComponent> components, IEnumerable<string> bareMetalVolumes, IEnumerable<string> localVolumes);
        List<VssBackupMetadata> ReleaseSnapshot(bool succeeded);
        Stream GetStream(string localPath);
        IEnumerable<VssSelectedComponent> GetComponents(IList<Guid> writerGuids);
        IEnumerable<VssSelectedComponent> GetComponents(Guid writerGuids);
        void PrepareRestoreComponents(IList<VssBackupMetadata> xmlDoc, IList<string> toRestoreComponentList);
        string GetVolumeVss(string volumename);
        IEnumerable<GroupItem> GetGroupItemsForServer(string path, IList<string> paths);
        void CheckVssComponentsForServer(string componentPath, string virtualPath, IList<string> paths, IList<VssSelectedComponent> components, List<string> excludedVirtualPath);
        bool HasGroupItems(string p);
        /// <summary>
        /// Returns an NtfsUsnInfo for one drive letter, the same type IRemotingConfig stores per
        /// save set and task.
        /// </summary>
        NtfsUsnInfo GetLastUsn(string driveletter);
        void EndRestore(bool succeeded);
        void ReleaseVssComponents();
    }
}
