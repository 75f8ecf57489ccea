/*
 * Presents a drive whose contents come from an IClientItemsRepository rather than from the disk.
 * The constructor opens a root directory on the repository once. Content queries, scanning, path
 * opening and creation, Path and ModificationDate are then forwarded to that root. Drive-level
 * answers are fixed: online, no parent, not hidden, system or access-denied, and root of itself.
 * As a MarshalByRefObject with a null lifetime lease, it can be handed across remoting boundaries.
 * A static helper classifies any path's drive type.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Repositories;

namespace GarroTia.Business.Restoration
{
    [System.Serializable]
    public class DBDriveFS : System.MarshalByRefObject, IDriveFS
    {
        /// <summary>
        /// RootDirectory is set only here. The drive itself is passed as the parent argument so the
        /// opened root is linked to it. The cast throws InvalidCastException if the returned object
        /// is not an IDirectoryFS.
        /// </summary>
        public DBDriveFS(IClientItemsRepository itemsRepository, string name, string label, string rootDirectory, DriveType driveType)
        {
            Name = name;
            VolumeLabel = label;
            RootDirectory = (IDirectoryFS)DBDirectoryFS.forDirectory(itemsRepository).toBeOpenedAt(rootDirectory, this);
            DriveType = driveType;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Every instance reports the same Id of 0.
        /// </summary>
        public long Id => 0;

        public string VolumeLabel { get; private set; }
        public IDirectoryFS RootDirectory { get; private set; }
        public DriveType DriveType { get; private set; }


        public bool IsOnline { get { return true; } }
        /// <summary>
        /// A no-op, since IsOnline is a constant true.
        /// </summary>
        public void RefreshOnlineStatus()
        {

        }

        public bool HasSubDirectories
        {
            get { return RootDirectory.HasSubDirectories; }
        }

        public bool HasRestorableItems()
        {
            return RootDirectory.HasRestorableItems();
        }

        public bool ContainsItemsByState(List<FileState> states)
        {
            return RootDirectory.ContainsItemsByState(states);
        }

        public bool ContainsItems()
        {
            return RootDirectory.ContainsItems();
        }

        public IIOFileSystem[] GetAll(ScanOptions scanOptions)
        {
            return RootDirectory.GetAll(scanOptions);
        }

        public IIOFileSystem toBeOpenedAt(string path)
        {
            return RootDirectory.toBeOpenedAt(path);
        }

        public IIOFileSystem toBeOpenedAt(string path, IDirectoryFS parent)
        {
            return RootDirectory.toBeOpenedAt(path, parent);
        }

        public IIOFileSystem toBeCreatedAt(string path)
        {
            return RootDirectory.toBeCreatedAt(path);
        }

        public bool Exists()
        {
            return RootDirectory.Exists();
        }

        public string Path
        {
            get { return RootDirectory.Path; }
        }

        /// <summary>
        /// Reads and writes go straight to the root directory; the drive keeps no date of its own.
        /// </summary>
        public long ModificationDate
        {
            get
            {
                return RootDirectory.ModificationDate;
            }
            set
            {
                RootDirectory.ModificationDate = value;
            }
        }

        public FileAttributeType Type
        {
            // Combines both flags, so a test for either Directory or Drive succeeds on a drive.
            get { return (FileAttributeType)(FileAttributeType.Directory | FileAttributeType.Drive); }
        }

        public IDirectoryFS Parent
        {
            get { return null; }
        }

        public IDriveFS RootDrive
        {
            get { return this; }
        }

        public bool IsHidden
        {
            get { return false; }
        }

        public bool IsSystem
        {
            get { return false; }
        }

        public bool IsPathTooLong
        {
            // Measures the root directory's path: 257 characters gives true, 256 gives false.
            get { return Path.Length > 256; }
        }

        /// <summary>
        /// Ignored, because RootDrive always returns this instance.
        /// </summary>
        public void SetRootDrive(IDriveFS rootDrive)
        {
        }

        public bool IsAccessDenied
        {
            get { return false; }
        }

        public void RetryAccess()
        {
        }

        public bool IsRoot
        {
            get { return true; }
        }

        public string RootName
        {
            get { return Name; }
        }

        /// <summary>
        /// Callers must check IsFilterable first, because FileName and ModificationDate throw
        /// NotSupportedException for a drive.
        /// </summary>
        bool IFilterable.IsFilterable
        {
            get { return false; }
        }

        string IFilterable.FileName
        {
            get { throw new System.NotSupportedException(); }
        }

        System.DateTime IFilterable.ModificationDate
        {
            get { throw new System.NotSupportedException(); }
        }

        /// <summary>
        /// Returning null gives the remoting object an infinite lease, so it stays reachable for
        /// the life of the host application domain.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Works on the root from SystemIOHelper.GetPathRoot. A null or empty root gives Unknown. A
        /// letter root whose directory exists gives the type System.IO.DriveInfo reports. A root
        /// starting with two backslashes is treated as Network. A root matching a network drive's
        /// Name is also Network, and anything else is Unknown.
        /// </summary>
        public static DriveType GetDriveTypeFromPath(string path)
        {
            var rootPath = SystemIOHelper.GetPathRoot(path);
            if (string.IsNullOrEmpty(rootPath))
            {
                return DriveType.Unknown;
            }
            if (char.IsLetter(rootPath[0]))
            {
                var localDrive = new System.IO.DriveInfo(rootPath);
                // A letter root whose directory does not exist is not returned here and falls
                // through to the network checks below.
                if (localDrive.RootDirectory.Exists)
                {
                    return localDrive.DriveType;
                }
            }
            if (rootPath.StartsWith("\\\\"))
            {
                return DriveType.Network;
            }
            // Uses exact, case-sensitive equality against each network drive's Name.
            if (GarroTia.IOSystem.DriveFS.GetNetworkDrives().Any(d => d.Name == rootPath))
            {
                return DriveType.Network;
            }
            return DriveType.Unknown;
        }


        #region IFilterableDirectory Membres

        public IEnumerable<IIOFileSystem> GetAllForCount(ScanOptions scanOptions)
        {
            // Only this member guards against a null RootDirectory, returning an empty sequence;
            // the other forwarding members would throw NullReferenceException.
            if (RootDirectory == null)
            {
                return Enumerable.Empty<IIOFileSystem>();
            }
            return RootDirectory.GetAllForCount(scanOptions);
        }

        #endregion
    }
}
