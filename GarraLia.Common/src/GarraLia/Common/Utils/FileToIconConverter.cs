using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GarraLia.Common.Utils.Win32;
using GarraLia.RemotingSharedLib.Business;

namespace GarraLia.Common.Utils
{
    /// <summary>
    /// Shell icons as WPF images: the icon of a file or folder, the generic icon of a file type,
    /// of a special folder, or a stock icon. Sizes up to 16 give the small icon, larger sizes the
    /// large one. Null when the shell has no icon.
    /// </summary>
    public class FileToIconConverter
    {
        public static FileToIconConverter Instance { get; } = new FileToIconConverter();

        private readonly ConcurrentDictionary<string, ImageSource> _defaultImages = new ConcurrentDictionary<string, ImageSource>();

        /// <summary>
        /// Stock icon identifiers of SHGetStockIconInfo.
        /// </summary>
        public enum SHSTOCKICONID : uint
        {
            SIID_DRIVEFIXED = 8,
        }

        /// <summary>
        /// The icon the shell shows for this file or folder.
        /// </summary>
        public ImageSource GetImage(string fileName, int size)
        {
            return GetShellIcon(fileName, 0, SHGFI_ICON | SizeFlag(size));
        }

        /// <summary>
        /// The generic folder icon, or the icon of the file's type, without reading the file.
        /// </summary>
        public ImageSource GetDefaultImage(bool isDirectory, string fileName, int size)
        {
            string name = isDirectory ? "folder" : Path.GetExtension(fileName ?? string.Empty);
            string key = (isDirectory ? "d:" : "f:") + name + ":" + size;
            return _defaultImages.GetOrAdd(key, _ => GetShellIcon(name, isDirectory ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL,
                SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | SizeFlag(size)));
        }

        /// <summary>
        /// The small icon of one of the user's special folders.
        /// </summary>
        public ImageSource GetSpecialFolderIcon(QuickAccessFolders folder)
        {
            return GetImage(Environment.GetFolderPath(FileUtil.ToSpecialFolder(folder)), 16);
        }

        public ImageSource GetSystemResourceIcon(SHSTOCKICONID id, bool large)
        {
            var info = new SHSTOCKICONINFO { cbSize = (uint)Marshal.SizeOf(typeof(SHSTOCKICONINFO)) };
            if (SHGetStockIconInfo(id, SHGSI_ICON | (large ? SHGSI_LARGEICON : SHGSI_SMALLICON), ref info) != 0)
                return null;
            return ToImageSource(info.hIcon);
        }

        private static uint SizeFlag(int size)
        {
            return size <= 16 ? SHGFI_SMALLICON : SHGFI_LARGEICON;
        }

        private static ImageSource GetShellIcon(string path, uint attributes, uint flags)
        {
            var info = new FileUtil.SHFILEINFO();
            if (FileUtil.SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), flags) == IntPtr.Zero)
                return null;
            return ToImageSource(info.hIcon);
        }

        private static ImageSource ToImageSource(IntPtr hIcon)
        {
            if (hIcon == IntPtr.Zero)
                return null;
            try
            {
                var image = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                image.Freeze();
                return image;
            }
            finally
            {
                DestroyIcon(hIcon);
            }
        }

        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private const uint SHGSI_ICON = 0x100;
        private const uint SHGSI_LARGEICON = 0x0;
        private const uint SHGSI_SMALLICON = 0x1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHSTOCKICONINFO
        {
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysImageIndex;
            public int iIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPath;
        }

        [DllImport("shell32.dll")]
        private static extern int SHGetStockIconInfo(SHSTOCKICONID siid, uint uFlags, ref SHSTOCKICONINFO psii);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
    }
}
