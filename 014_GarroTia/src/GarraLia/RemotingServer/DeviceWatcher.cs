using System;
using System.IO;

namespace GarraLia.RemotingServer
{
    /// <summary>
    /// Watches the devices (drives, the read-only directory) that carry offline backups. On
    /// Windows the service learns of device arrival and removal through device notifications
    /// registered on its service handle; those do not exist here, so this watcher raises no event.
    /// </summary>
    public class DeviceWatcher
    {
        public DeviceWatcher(string serviceName, IntPtr serviceHandle, Action stopAction)
        {
        }

        public event EventHandler<DeviceChangedEventArgs> OnDeviceChange;

        public void StartWatcher()
        {
        }

        public void AddDeviceWatcher(string path, string volumeLabel)
        {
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
