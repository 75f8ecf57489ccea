using System.IO;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.RemotingSharedLib.Business.IOSystem
{
    /// <summary>
    /// Drive treated as a directory tree. The online status is cached until RefreshOnlineStatus is
    /// called.
    /// </summary>
    public interface IDriveFS : IDirectoryFS
    {
        /// <summary>
        /// Get the label of the drive's volume
        /// </summary>
        string VolumeLabel { get; }

        IDirectoryFS RootDirectory { get; }

        DriveType DriveType { get; }

        /// <summary>
        /// Determine if this drive is online
        /// </summary>
        bool IsOnline { get; }

        void RefreshOnlineStatus();
    }
}
