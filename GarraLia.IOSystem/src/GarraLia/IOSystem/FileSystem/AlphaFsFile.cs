using System;
using System.IO;
using GarraLia.IOSystem.ShadowCopy;
using GarraLia.RemotingSharedLib;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using LongPath = Alphaleonis.Win32.Filesystem.Path;

namespace GarraLia.IOSystem.FileSystem
{
    /// <summary>
    /// File operations through AlphaFS long paths. Each call runs under the impersonation selected
    /// for its path; with useVss the path is read through the shadow copy when one is held.
    /// </summary>
    internal class AlphaFsFile : IFile
    {
        private readonly IVssHelper _shadowCopy;
        private readonly IImpersonation _impersonation;

        public AlphaFsFile(IVssHelper shadowCopy, IImpersonation impersonation)
        {
            _shadowCopy = shadowCopy;
            _impersonation = impersonation;
        }

        public Stream Create(string path)
        {
            return _impersonation.Execute(() => (Stream)System.IO.File.Create(LongPath.GetLongPath(path)), path);
        }

        public Stream Open(string path, FileMode mode, FileAccess access)
        {
            return _impersonation.Execute(() => (Stream)System.IO.File.Open(LongPath.GetLongPath(path), mode, access), path);
        }

        public Stream Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return _impersonation.Execute(() => (Stream)System.IO.File.Open(LongPath.GetLongPath(path), mode, access, share), path);
        }

        public Stream OpenRead(bool useVss, string path)
        {
            return _impersonation.Execute(() => useVss
                ? _shadowCopy.OpenRead(path)
                : System.IO.File.OpenRead(LongPath.GetLongPath(path)), path);
        }

        public Stream OpenBackupRead(bool useVss, string path)
        {
            return _impersonation.Execute(() => useVss
                ? _shadowCopy.OpenBackupRead(path)
                : Alphaleonis.Win32.Filesystem.File.OpenBackupRead(LongPath.GetLongPath(path)), path);
        }

        /// <summary>
        /// Backup streams (security data included) exist on Windows only: a file gets its content
        /// written as is, and a folder has no content here, so its stream takes the data and keeps
        /// none. restoreAcl has nothing to apply.
        /// </summary>
        public Stream OpenBackupWrite(string path, bool isFolder, bool restoreAcl)
        {
            if (isFolder)
                return Stream.Null;
            return _impersonation.Execute(() => (Stream)System.IO.File.Open(LongPath.GetLongPath(path), FileMode.Create, FileAccess.ReadWrite), path);
        }

        public byte[] ReadAllBytes(string path)
        {
            return _impersonation.Execute(() => System.IO.File.ReadAllBytes(LongPath.GetLongPath(path)), path);
        }

        public void Delete(string path)
        {
            _impersonation.Execute(() => System.IO.File.Delete(LongPath.GetLongPath(path)), path);
        }

        /// <summary>
        /// Access-denied errors propagate; any other failure reads as "does not exist".
        /// </summary>
        public bool Exists(bool useVss, string path)
        {
            try
            {
                return _impersonation.Execute(() => System.IO.File.Exists(useVss ? VssHelper.GetVssLongPath(path) : LongPath.GetLongPath(path)), path);
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch
            {
                return false;
            }
        }

        public void Move(string sourceFilename, string destinationFilename)
        {
            _impersonation.Execute(() => System.IO.File.Move(LongPath.GetLongPath(sourceFilename), LongPath.GetLongPath(destinationFilename)), sourceFilename);
        }

        public void Replace(string sourceFilename, string destinationFilename, string destinationBackupFilename)
        {
            _impersonation.Execute(() => System.IO.File.Replace(LongPath.GetLongPath(sourceFilename), LongPath.GetLongPath(destinationFilename),
                destinationBackupFilename == null ? null : LongPath.GetLongPath(destinationBackupFilename)), sourceFilename);
        }

        public void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc)
        {
            _impersonation.Execute(() => System.IO.File.SetLastWriteTimeUtc(LongPath.GetLongPath(path), lastWriteTimeUtc), path);
        }

        public void SetFileAttributes(string path, FileAttributes attributes)
        {
            _impersonation.Execute(() => System.IO.File.SetAttributes(LongPath.GetLongPath(path), attributes), path);
        }

        public void Copy(string source, string destination, bool overwrite = false)
        {
            _impersonation.Execute(() => System.IO.File.Copy(LongPath.GetLongPath(source), LongPath.GetLongPath(destination), overwrite), source);
        }

        public DateTime GetLastWriteTimeUtc(string path)
        {
            return _impersonation.Execute(() => System.IO.File.GetLastWriteTimeUtc(LongPath.GetLongPath(path)), path);
        }

        /// <summary>
        /// No file type has a header checker, so every file is read without a header check.
        /// </summary>
        public IFileHeaderChecker FindHeaderChecker(string fileName)
        {
            return null;
        }
    }
}
