/*
 * Pulls one icon out of a file's icon resources through the Windows shell and returns it as a
 * managed bitmap. The native icon handles are then destroyed. The shorter overload reads from
 * Shell32.dll.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GarraLia.ViewModel.Common
{
    public class IconExtractor
    {
        [DllImport("Shell32.dll", EntryPoint = "ExtractIconExW", CharSet = CharSet.Unicode, ExactSpelling = true,
       CallingConvention = CallingConvention.StdCall)]
        private static extern int ExtractIconEx(
        string sFile, int iIndex, out IntPtr piLargeVersion, out IntPtr piSmallVersion, int amountIcons);

        [DllImport("User32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);


        public static Image Extract(int number, bool largeIcon)
        {
            return Extract("Shell32.dll", number, largeIcon);
        }

        /// <summary>
        /// Get an icon from a given resource.
        /// </summary>
        public static Image Extract(string file, int number, bool largeIcon)
        {
            IntPtr large;
            IntPtr small;
            // Requests exactly one icon at the given index; both a large and a small handle come
            // back, and a result of 0 means nothing was extracted.
            int extracted = ExtractIconEx(file, number, out large, out small, 1);
            try
            {
                if (extracted == 0) return null;
                // ToBitmap makes an independent bitmap, so the returned image stays valid after
                // the handles are destroyed in finally.
                using (Icon icon = Icon.FromHandle(largeIcon ? large : small))
                {
                    return icon.ToBitmap();
                }
            }
            catch
            {
                // Any failure while converting yields null instead of an exception.
                return null;
            }
            finally
            {
                // Both handles are released whichever size was requested.
                if (large != IntPtr.Zero) DestroyIcon(large);
                if (small != IntPtr.Zero) DestroyIcon(small);
            }
        }
        
    }
}
