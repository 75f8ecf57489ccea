using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace GarraLia.IOSystem.FileSystem
{
    /// <summary>
    /// Native calls of the file system service. On Windows the free space comes from kernel32; on
    /// other systems from the mounted drive that holds the path.
    /// </summary>
    internal static class NativeMethod
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "GetDiskFreeSpaceEx")]
        private static extern bool GetDiskFreeSpaceExWin32(string lpDirectoryName, out ulong lpFreeBytesAvailable,
            out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        public static bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable,
            out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return GetDiskFreeSpaceExWin32(directoryName, out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes);

            freeBytesAvailable = totalNumberOfBytes = totalNumberOfFreeBytes = 0;
            if (string.IsNullOrEmpty(directoryName))
                return false;
            var fullPath = Path.GetFullPath(directoryName);
            // The drive with the longest mount point that holds the path.
            var drive = DriveInfo.GetDrives()
                .Where(d => fullPath.StartsWith(d.Name, StringComparison.Ordinal))
                .OrderByDescending(d => d.Name.Length)
                .FirstOrDefault();
            if (drive == null || !drive.IsReady)
                return false;
            freeBytesAvailable = (ulong)drive.AvailableFreeSpace;
            totalNumberOfBytes = (ulong)drive.TotalSize;
            totalNumberOfFreeBytes = (ulong)drive.TotalFreeSpace;
            return true;
        }
    }
}
