/*
 * Remote file-system access built on the file-object factory. It enumerates drives, gets, creates
 * and renames directories, and gets files. It also lists VSS components for a list of writer ids
 * and sets up drive watchers.
 */
using System;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Service;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Service;

namespace GarroTia.RemotingSharedLib
{
    public interface IRemotingIO : IIOFileSystemFactory
    {
        IDriveFS[] GetDrives();

        IDirectoryFS GetDirectoryFS(string path);

        IDirectoryFS CreateDirectoryFS(string path);

        IDirectoryFS RenameDirectoryFS(string oldPath, string newPath);

        IFileFS GetFileFS(string path);

        IEnumerable<VssSelectedComponent> GetVssComponents(IList<Guid> writers);

        void SetDriveWatchers();
    }
}
