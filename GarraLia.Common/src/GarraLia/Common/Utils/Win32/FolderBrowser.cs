using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GarraLia.Common.Utils.Win32
{
    /// <summary>
    /// Root of the folder tree. The values are the shell's CSIDL numbers, which are also the
    /// values of Environment.SpecialFolder, so one casts to the other.
    /// </summary>
    public enum FolderBrowserRoot
    {
        Desktop = 0x0000,
        Personal = 0x0005,
        MyComputer = 0x0011,
        NetworkNeighborhood = 0x0012,
    }

    /// <summary>
    /// The shell's folder picker (SHBrowseForFolder). Title is the window text, Caption the text
    /// above the tree.
    /// </summary>
    public class FolderBrowser
    {
        private const int MAX_PATH = 260;
        private const uint BIF_RETURNONLYFSDIRS = 0x0001;
        private const uint BIF_EDITBOX = 0x0010;
        private const uint BIF_NEWDIALOGSTYLE = 0x0040;
        private const uint BIF_NONEWFOLDERBUTTON = 0x0200;
        private const int BFFM_INITIALIZED = 1;
        private const int BFFM_SETSELECTIONW = 0x400 + 103;

        public FolderBrowserRoot RootFolder { get; set; }
        public string Title { get; set; }
        public string Caption { get; set; }
        public string InitialPath { get; set; }
        public bool ShowNewFolderButton { get; set; }
        public bool ShowEditBox { get; set; }
        public string SelectedPath { get; private set; }

        /// <summary>
        /// Shows the picker owned by the given window handle (IntPtr.Zero for none). Returns true
        /// when a file-system folder was chosen, false when cancelled.
        /// </summary>
        public bool? ShowDialog(IntPtr owner)
        {
            IntPtr root = IntPtr.Zero;
            SHGetSpecialFolderLocation(owner, (int)RootFolder, out root);
            try
            {
                var flags = BIF_RETURNONLYFSDIRS | BIF_NEWDIALOGSTYLE;
                if (!ShowNewFolderButton)
                    flags |= BIF_NONEWFOLDERBUTTON;
                if (ShowEditBox)
                    flags |= BIF_EDITBOX;

                var info = new BROWSEINFO
                {
                    hwndOwner = owner,
                    pidlRoot = root,
                    pszDisplayName = new string('\0', MAX_PATH),
                    lpszTitle = Caption,
                    ulFlags = flags,
                    lpfn = BrowseCallback,
                };

                IntPtr pidl = SHBrowseForFolder(ref info);
                if (pidl == IntPtr.Zero)
                    return false;
                try
                {
                    var path = new StringBuilder(MAX_PATH);
                    if (!SHGetPathFromIDList(pidl, path))
                        return false;
                    SelectedPath = path.ToString();
                    return true;
                }
                finally
                {
                    Marshal.FreeCoTaskMem(pidl);
                }
            }
            finally
            {
                if (root != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(root);
            }
        }

        private int BrowseCallback(IntPtr hwnd, int msg, IntPtr lParam, IntPtr data)
        {
            if (msg == BFFM_INITIALIZED)
            {
                if (!string.IsNullOrEmpty(Title))
                    SetWindowText(hwnd, Title);
                if (!string.IsNullOrEmpty(InitialPath))
                    SendMessage(hwnd, BFFM_SETSELECTIONW, new IntPtr(1), InitialPath);
            }
            return 0;
        }

        private delegate int BrowseCallbackProc(IntPtr hwnd, int msg, IntPtr lParam, IntPtr data);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BROWSEINFO
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public string pszDisplayName;
            public string lpszTitle;
            public uint ulFlags;
            public BrowseCallbackProc lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHBrowseForFolder(ref BROWSEINFO lpbi);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

        [DllImport("shell32.dll")]
        private static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, out IntPtr ppidl);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SetWindowText(IntPtr hWnd, string lpString);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);
    }
}
