using System.IO;
using GarraLia.ServiceCommon.SystemIO;

namespace GarraLia.IOSystem.FileSystem
{
    /// <summary>
    /// Volumes seen as files: a volume root is opened as one raw stream, through the shadow copy
    /// when one is held.
    /// </summary>
    internal class AlphaFsVolume : IVolume
    {
        /// <summary>
        /// The device namespace under which volume names sit.
        /// </summary>
        public string RootPath => Alphaleonis.Win32.Filesystem.Path.LongPathPrefix;

        public bool IsVolume(bool useVss, string volumeName)
        {
            return ShadowCopy.Volume.IsVolume(volumeName);
        }

        /// <summary>
        /// Raw volumes have no backup semantics here, so useBackup changes nothing.
        /// </summary>
        public Stream Open(string targetFilename, FileMode openOrCreate, FileAccess readWrite, FileShare fileShare, bool useBackup)
        {
            return new FileStream(targetFilename, openOrCreate, readWrite, fileShare);
        }
    }
}
