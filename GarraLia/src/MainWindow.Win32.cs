using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace ElreLin
{
    /// <summary>
    /// The Win32 calls MoveToCenter uses to find the work area of the monitor nearest the window.
    /// </summary>
    public partial class MainWindow
    {
        private const int MONITOR_DEFAULTTONEAREST = 0x00000002;

        private IntPtr Handle
        {
            get { return new WindowInteropHelper(this).Handle; }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, [In, Out] MONITORINFO lpmi);

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public int Width
            {
                get { return right - left; }
            }

            public int Height
            {
                get { return bottom - top; }
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private class MONITORINFO
        {
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }
    }
}
