using System;
using System.IO;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// A file, folder or volume that appeared, changed or went away.
    /// </summary>
    [Serializable]
    public class FileChangedEventArgs : EventArgs
    {
        public FileChangedEventArgs(string path, string oldPath, string volumeLabel, WatcherChangeTypes changeType)
        {
            Path = path;
            OldPath = oldPath;
            VolumeLabel = volumeLabel;
            ChangeType = changeType;
        }

        public string Path { get; private set; }

        /// <summary>
        /// The former path of a renamed item; null otherwise.
        /// </summary>
        public string OldPath { get; private set; }

        public string VolumeLabel { get; private set; }

        public WatcherChangeTypes ChangeType { get; private set; }
    }
}
