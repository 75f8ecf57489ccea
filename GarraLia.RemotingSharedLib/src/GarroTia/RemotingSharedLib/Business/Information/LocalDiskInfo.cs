using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace GarroTia.RemotingSharedLib.Business.Information
{
    /// <summary>
    /// Serialized as the root element "systeminfo", not one named after the class.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName="systeminfo")]
    public class LocalDiskInfo
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetVolumeNameForVolumeMountPoint(
            string lpszVolumeMountPoint,
            [Out] StringBuilder lpszVolumeName,
            uint cchBufferLength
            );

        public static string GetVolumeName(string MountPoint)
        {            
            // 100 characters fits a volume GUID path such as \\?\Volume{...}\ (49 characters plus
            // terminator).
            StringBuilder VolName = new StringBuilder(100);

            // The mount point must end in a backslash; DriveInfo.Name such as "C:\" already does.
            if (!GetVolumeNameForVolumeMountPoint(MountPoint, VolName, 100))
            {                
                // Throws on failure, which in GetInfos aborts the whole query.
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }            
            return VolName.ToString();
        }


        [System.Xml.Serialization.XmlAttribute("name")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttribute("availablesize")]
        public Int64 AvailableSize { get; set; }

        [System.Xml.Serialization.XmlAttribute("totalsize")]
        public Int64 TotalSize { get; set; }

        [System.Xml.Serialization.XmlAttribute("drivetype")]
        public DriveType DriveType { get; set; }

        [System.Xml.Serialization.XmlAttribute("volumeLabel")]
        public string VolumeLabel { get; set; }

        [System.Xml.Serialization.XmlAttribute("volumeName")]
        public string VolumeName { get; set; }


        private LocalDiskInfo()
        { }

        /// <summary>
        /// All or nothing: one drive throwing in the projection, for example from GetVolumeName,
        /// leaves the whole list empty.
        /// </summary>
        public static List<LocalDiskInfo> GetInfos()
        {
            var result = new List<LocalDiskInfo>();
            try
            {
                result.AddRange(DriveInfo.GetDrives().Where(driveInfo =>
                {
                    // Not-ready drives are skipped because their size and label properties throw.
                    if (driveInfo.IsReady && driveInfo.DriveType != DriveType.CDRom)
                    {
                        return true;
                    }
                    return false;
                }).Select(driveInfo => new LocalDiskInfo
                {
                    Name = driveInfo.Name,
                    DriveType = driveInfo.DriveType,
                    AvailableSize = driveInfo.AvailableFreeSpace,
                    TotalSize = driveInfo.TotalSize,
                    VolumeLabel = driveInfo.VolumeLabel,                    
                    VolumeName = driveInfo.DriveType == DriveType.Network ? null : GetVolumeName(driveInfo.Name)
                }));
            }
            catch (Exception)
            {}
            return result;
        }
    }
}
