/*
 * Models a local or mapped network drive as an object that also serves as its own root directory,
 * passing most directory operations through to RootDirectory. GetDrives builds drives from
 * DriveInfo for ready volumes that are not network drives, and builds network drives from the
 * current client user's registry hive. It then merges the two sets and sorts them by name. The
 * constructors and RefreshOnlineStatus wrap root-directory access for network drives in a scope
 * that turns off impersonation, and they compute IsOnline from that access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Microsoft.Win32;

using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Utils;

namespace GarroTia.IOSystem
{
    [Serializable]
    public class DriveFS : MarshalByRefObject, IDriveFS
    {
        /// <summary>
        /// Used for network drives found in the registry. An UnauthorizedAccessException while
        /// opening or probing the root marks the drive offline instead of failing construction, and
        /// RootDirectory stays unset if opening it threw.
        /// </summary>
        public DriveFS(string name, string label, System.IO.DriveType driveType)
        {
            this.Name = name;
            VolumeLabel = label;
            DriveType = driveType;

            // For non-network drives the helper returns null, and a using block with a null
            // resource simply disposes nothing.
            using (SuppressImpersonationForNetworkDrive())
            {
                try
                {
                    RootDirectory = DirectoryFS.forDirectory.toBeOpenedAt(name, this);
                    IsOnline = RootDirectory.Exists();
                }
                catch (UnauthorizedAccessException)
                {
                    IsOnline = false;
                }
            }
        }

        /// <summary>
        /// Takes an already opened root directory. After the online check, SetRootDrive links that
        /// root back to this drive, and this linking happens outside the suppression scope.
        /// </summary>
        public DriveFS(string name, string label, IDirectoryFS rootDirectory, System.IO.DriveType driveType)
        {
            this.Name = name;
            VolumeLabel = label;
            DriveType = driveType;

            using (SuppressImpersonationForNetworkDrive())
            {
                RootDirectory = rootDirectory;

                try
                {
                    IsOnline = rootDirectory.Exists();
                }
                catch (UnauthorizedAccessException)
                {
                    IsOnline = false;
                }
            }

            rootDirectory.SetRootDrive(this);
        }

        /// <summary>
        /// IsOnline comes from DriveInfo.IsReady rather than from probing the directory, and this
        /// path has no exception handler.
        /// </summary>
        public DriveFS(System.IO.DriveInfo driveInfo)
        {
            Name = driveInfo.Name;
            VolumeLabel = driveInfo.VolumeLabel;
            DriveType = driveInfo.DriveType;

            using (SuppressImpersonationForNetworkDrive())
            {
                RootDirectory = DirectoryFS.forDirectory.toBeOpenedAt(driveInfo.RootDirectory.FullName, this);
                IsOnline = driveInfo.IsReady;
            }
        }

        public string Name { get; private set; }
        /// <summary>
        /// Id is not available on this type, and reading it throws.
        /// </summary>
        public long Id { get { throw new NotSupportedException(); } }
        public string VolumeLabel { get; private set; }
        public IDirectoryFS RootDirectory { get; private set; }
        public System.IO.DriveType DriveType { get; private set; }
        public bool IsOnline { get; private set; }
        public bool IsAccessDenied { get { return RootDirectory.IsAccessDenied; } }

        /// <summary>
        /// Re-links the root to this drive before retrying, without suppressing impersonation.
        /// </summary>
        public void RetryAccess()
        {
            RootDirectory.SetRootDrive(this);
            RootDirectory.RetryAccess();
        }

        /// <summary>
        /// Retries access at most once. If access is still denied, the drive is marked offline
        /// without checking existence. Otherwise it re-links the root and uses Exists as the online
        /// state.
        /// </summary>
        public void RefreshOnlineStatus()
        {
            using (SuppressImpersonationForNetworkDrive())
            {
                try
                {
                    if (RootDirectory.IsAccessDenied)
                        RootDirectory.RetryAccess();

                    if (RootDirectory.IsAccessDenied)
                    {
                        IsOnline = false;
                        return;
                    }

                    RootDirectory.SetRootDrive(this);
                    IsOnline = RootDirectory.Exists();
                }
                catch (UnauthorizedAccessException)
                {
                    IsOnline = false;
                }
            }
        }

        /// <summary>
        /// Network drives are excluded from the DriveInfo query because they come from the
        /// registry, which supplies their labels. The query is lazy, so DriveFS objects are created
        /// during ToArray. Sorting by Name orders, for example, "C:\" before "Z:\".
        /// </summary>
        public static IDriveFS[] GetDrives()
        {
            var drives =
                from d in System.IO.DriveInfo.GetDrives()
                where d.IsReady && d.DriveType != System.IO.DriveType.Network
                select (IDriveFS)new DriveFS(d);
            var networkDrives = GetNetworkDrives();

            return drives.Concat(networkDrives).OrderBy(d => d.Name).ToArray();
        }

        IDisposable SuppressImpersonationForNetworkDrive()
        {
            // for network drive, we don't want impersonation to be performed because it causes
            // authentication error for any data access
            if (DriveType != System.IO.DriveType.Network)
                return null;

            return ImpersonationProxy.Suppress();
        }

        /// <summary>
        /// An iterator: nothing is read until enumeration begins, and each registry key is disposed
        /// as enumeration leaves its using block. With no client SID it yields nothing.
        /// </summary>
        public static IEnumerable<IDriveFS> GetNetworkDrives()
        {
            var currentUserSID = ClientContext.SID;
            if (currentUserSID != null)
            {
                // Reads HKEY_USERS\<SID>\Network, where each subkey name forms a drive name.
                using (var networkKey = Registry.Users.OpenSubKey(currentUserSID))
                {
                    if (networkKey != null)
                    {
                        using (var drivesKey = networkKey.OpenSubKey("Network"))
                        {
                            if (drivesKey != null)
                                foreach (var driveKeyName in drivesKey.GetSubKeyNames())
                                    using (var driveKey = drivesKey.OpenSubKey(driveKeyName))
                                    {
                                        if (driveKey != null)
                                        {
                                            var val = driveKey.GetValue("ConnectionType");
                                            // Skips an entry only when ConnectionType is present
                                            // as an int other than 1. A missing or non-int value
                                            // keeps the entry.
                                            if (val is int && (int)val != 1)
                                                continue;

                                            var remotePath = (string)driveKey.GetValue("RemotePath");
                                            // A subkey named "Z" becomes the drive name "Z:\".
                                            var name = string.Format("{0}:\\", driveKeyName);
                                            var label = FormatHelper.GetRemoteDriveLabel(remotePath);

                                            yield return new DriveFS(name, label, System.IO.DriveType.Network);
                                        }
                                    }
                        }
                    }
                }
            }
        }

        #region IDirectoryFS implementation. This class can be used as a root directory.


        public bool HasSubDirectories { get { return RootDirectory.HasSubDirectories; } }

        /// <summary>
        /// Reports true without scanning the drive. ContainsItemsByState below does the same,
        /// ignoring the states.
        /// </summary>
        public bool HasRestorableItems()
        {
            return true;
        }

        public bool ContainsItemsByState(List<FileState> states)
        {
            return true;
        }

        /// <summary>
        /// Not available for a drive, so it throws.
        /// </summary>
        public bool ContainsItems()
        {
            throw new NotSupportedException();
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
        /// <summary>
        /// Falls back to Name when RootDirectory is null, which happens if the first constructor
        /// failed to open it.
        /// </summary>
        public string Path { get { return RootDirectory?.Path ?? Name; } }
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
            get { return FileAttributeType.Drive; }
        }

        /// <summary>
        /// A drive has no parent and is its own RootDrive.
        /// </summary>
        public IDirectoryFS Parent { get { return null; } }
        public IDriveFS RootDrive { get { return this; } }
        public bool IsHidden { get { return false; } }
        public bool IsSystem { get { return false; } }
        /// <summary>
        /// A path counts as too long only above 256 characters.
        /// </summary>
        public bool IsPathTooLong { get { return Path.Length > 256; } }
        /// <summary>
        /// A no-op, because the drive is already its own root.
        /// </summary>
        public void SetRootDrive(IDriveFS rootDrive)
        {
        }

        #endregion

        public bool IsRoot { get { return true; } }
        public string RootName { get { return Name; } }

        #region IFilterable implementation

        /// <summary>
        /// Drives are never filterable. The other filter members throw NotSupportedException.
        /// </summary>
        bool IFilterable.IsFilterable { get { return false; } }
        string IFilterable.FileName { get { throw new NotSupportedException(); } }
        DateTime IFilterable.ModificationDate { get { throw new NotSupportedException(); } }

        #endregion

        /// <summary>
        /// Under .NET Remoting, returning a null lease gives this object an unlimited lifetime
        /// rather than letting it expire.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Unlike GetAll, this returns an empty sequence when there is no root directory.
        /// </summary>
        public IEnumerable<IIOFileSystem> GetAllForCount(ScanOptions scanOptions)
        {
            if (RootDirectory == null)
                return Enumerable.Empty<IIOFileSystem>();
            return RootDirectory.GetAllForCount(scanOptions);
        }
    }
}
