using System;
using System.IO;
using System.Runtime.InteropServices;

namespace GarroTia.DataAccess
{
    public abstract class LevelDbRepository
    {
        static LevelDbRepository()
        {
            // IntPtr.Size is 8 in a 64-bit process, so the native DLL is picked from the x64 or
            // x86 subfolder to match the process bitness.
            var platformDir = IntPtr.Size == 8 ? "x64" : "x86";
            // The path is relative, so LoadLibrary resolves it against the DLL search order, not
            // against this assembly's folder.
            var path = Path.Combine(platformDir, "leveldb.dll");
            
            //We use this in order to load the dll at runtime without copy error (since
            //it's a native assembly).
            if (LoadLibrary(path) == IntPtr.Zero)
            {
                // Throwing in a static constructor surfaces as TypeInitializationException, and
                // the type stays unusable for the rest of the AppDomain.
                throw new InvalidOperationException("Cannot load " + path);
            }
        }

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);
    }
}
