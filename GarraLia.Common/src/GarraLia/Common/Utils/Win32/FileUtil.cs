using System;
using System.Runtime.InteropServices;
using GarraLia.RemotingSharedLib.Business;

namespace GarraLia.Common.Utils.Win32
{
    /// <summary>
    /// Names the shell shows for files, folders and file types (SHGetFileInfo). Each method returns
    /// null when the shell gives no answer.
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// Display name of a file or folder, e.g. "Local Disk (C:)" for "C:\".
        /// </summary>
        public static string GetDisplayName(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            var info = new SHFILEINFO();
            if (SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI_DISPLAYNAME) == IntPtr.Zero)
                return null;
            return string.IsNullOrEmpty(info.szDisplayName) ? null : info.szDisplayName;
        }

        /// <summary>
        /// Display name of a quick access folder (the user's Desktop, Documents, Videos, Pictures
        /// or Music).
        /// </summary>
        public static string GetDisplayName(QuickAccessFolders folder)
        {
            return GetDisplayName(Environment.GetFolderPath(ToSpecialFolder(folder)));
        }

        /// <summary>
        /// Description of a file type, e.g. "Windows Batch File" for ".bat".
        /// </summary>
        public static string GetExtensionDescription(string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return null;
            var info = new SHFILEINFO();
            if (SHGetFileInfo(extension, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info), SHGFI_TYPENAME | SHGFI_USEFILEATTRIBUTES) == IntPtr.Zero)
                return null;
            return string.IsNullOrEmpty(info.szTypeName) ? null : info.szTypeName;
        }

        internal static Environment.SpecialFolder ToSpecialFolder(QuickAccessFolders folder)
        {
            switch (folder)
            {
                case QuickAccessFolders.MyDocuments:
                    return Environment.SpecialFolder.MyDocuments;
                case QuickAccessFolders.MyVideos:
                    return Environment.SpecialFolder.MyVideos;
                case QuickAccessFolders.MyPictures:
                    return Environment.SpecialFolder.MyPictures;
                case QuickAccessFolders.MyMusic:
                    return Environment.SpecialFolder.MyMusic;
                default:
                    return Environment.SpecialFolder.Desktop;
            }
        }

        private const uint SHGFI_DISPLAYNAME = 0x200;
        private const uint SHGFI_TYPENAME = 0x400;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);
    }
}
