using System;
using System.Runtime.InteropServices;
using System.IO;

namespace GarraLia.DataAccess.LevelDB
{
    public abstract class LevelDbRepository
    {
        static LevelDbRepository()
        {
            // Off Windows there is no kernel32: the LevelDB binding loads the system libleveldb
            // itself (Mono dllmap), so nothing is preloaded.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;
            // Picks the native library folder by pointer size: 8 bytes means a 64-bit process, so
            // the x64 copy is loaded.
            var dll = Path.Combine((IntPtr.Size == 8) ? "x64" : "x86", "leveldb.dll");
            // Loading it early in the static constructor makes later P/Invoke calls resolve to
            // this copy; failure stops every derived repository from being created.
            if (LoadLibrary(dll) == IntPtr.Zero) { throw new InvalidOperationException("Cannot load " + dll); }
        }

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr LoadLibrary(string lpFileName);
    }
}
