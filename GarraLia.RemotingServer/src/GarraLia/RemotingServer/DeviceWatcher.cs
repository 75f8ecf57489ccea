using System;
using System.Collections.Generic;
using System.IO;

namespace GarraLia.RemotingServer
{
    /// <summary>
    /// Watches the devices (drives, the read-only directory) that carry offline backups. On
    /// Windows the service learns of device arrival and removal through device notifications
    /// registered on its service handle; those have no counterpart here, so each added path (a
    /// folder or a drive root) is watched with a FileSystemWatcher instead, and a file created,
    /// changed or deleted in it raises OnDeviceChange with the path, its label and the change type.
    /// </summary>
    public class DeviceWatcher
    {
        private readonly Dictionary<string, FileSystemWatcher> _watchers = new Dictionary<string, FileSystemWatcher>();
        private bool _started;

        public DeviceWatcher(string serviceName, IntPtr serviceHandle, Action stopAction)
        {
        }

        public event EventHandler<DeviceChangedEventArgs> OnDeviceChange;

        public void StartWatcher()
        {
            lock (_watchers)
            {
                _started = true;
                foreach (var watcher in _watchers.Values)
                    watcher.EnableRaisingEvents = true;
            }
        }

        public void AddDeviceWatcher(string path, string volumeLabel)
        {
            lock (_watchers)
            {
                if (_watchers.ContainsKey(path))
                    return;

                var watcher = new FileSystemWatcher(path);
                FileSystemEventHandler raise = (s, e) => OnDeviceChange?.Invoke(this, new DeviceChangedEventArgs(path, volumeLabel, e.ChangeType));
                watcher.Created += raise;
                watcher.Changed += raise;
                watcher.Deleted += raise;
                watcher.EnableRaisingEvents = _started;
                _watchers.Add(path, watcher);
            }
        }
    }

    /// <summary>
    /// A watched device that arrived or went away.
    /// </summary>
    public class DeviceChangedEventArgs : EventArgs
    {
        public DeviceChangedEventArgs(string path, string volumeLabel, WatcherChangeTypes changeType)
        {
            Path = path;
            VolumeLabel = volumeLabel;
            ChangeType = changeType;
        }

        public string Path { get; private set; }

        public string VolumeLabel { get; private set; }

        public WatcherChangeTypes ChangeType { get; private set; }
    }
}
