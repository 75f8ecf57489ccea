// Stand-in for the LevelDB .NET binding: P/Invoke declarations of LevelDB's C API (leveldb/c.h),
// as exported by Debian's libleveldb1d (mapped from "leveldb" by LevelDB.dll.config under Mono).
using System;
using System.Runtime.InteropServices;

namespace LevelDB
{
    internal static class Native
    {
        private const string Lib = "leveldb";

        [DllImport(Lib)] public static extern IntPtr leveldb_options_create();
        [DllImport(Lib)] public static extern void leveldb_options_destroy(IntPtr options);
        [DllImport(Lib)] public static extern void leveldb_options_set_create_if_missing(IntPtr options, byte value);
        [DllImport(Lib)] public static extern void leveldb_options_set_compression(IntPtr options, int value);

        [DllImport(Lib)] public static extern IntPtr leveldb_readoptions_create();
        [DllImport(Lib)] public static extern void leveldb_readoptions_destroy(IntPtr options);
        [DllImport(Lib)] public static extern IntPtr leveldb_writeoptions_create();
        [DllImport(Lib)] public static extern void leveldb_writeoptions_destroy(IntPtr options);

        [DllImport(Lib)] public static extern IntPtr leveldb_open(IntPtr options, string name, ref IntPtr errptr);
        [DllImport(Lib)] public static extern void leveldb_close(IntPtr db);
        [DllImport(Lib)] public static extern IntPtr leveldb_get(IntPtr db, IntPtr options, byte[] key, UIntPtr keylen, out UIntPtr vallen, ref IntPtr errptr);
        [DllImport(Lib)] public static extern void leveldb_write(IntPtr db, IntPtr options, IntPtr batch, ref IntPtr errptr);
        [DllImport(Lib)] public static extern void leveldb_free(IntPtr ptr);

        [DllImport(Lib)] public static extern IntPtr leveldb_writebatch_create();
        [DllImport(Lib)] public static extern void leveldb_writebatch_destroy(IntPtr batch);
        [DllImport(Lib)] public static extern void leveldb_writebatch_put(IntPtr batch, byte[] key, UIntPtr klen, byte[] val, UIntPtr vlen);

        [DllImport(Lib)] public static extern IntPtr leveldb_create_iterator(IntPtr db, IntPtr options);
        [DllImport(Lib)] public static extern void leveldb_iter_destroy(IntPtr iterator);
        [DllImport(Lib)] public static extern byte leveldb_iter_valid(IntPtr iterator);
        [DllImport(Lib)] public static extern void leveldb_iter_seek_to_first(IntPtr iterator);
        [DllImport(Lib)] public static extern void leveldb_iter_next(IntPtr iterator);
        [DllImport(Lib)] public static extern IntPtr leveldb_iter_key(IntPtr iterator, out UIntPtr klen);
        [DllImport(Lib)] public static extern IntPtr leveldb_iter_value(IntPtr iterator, out UIntPtr vlen);

        /// <summary>Throws when LevelDB reported an error, and frees its message.</summary>
        public static void Check(IntPtr errptr)
        {
            if (errptr == IntPtr.Zero) return;
            var message = Marshal.PtrToStringAnsi(errptr);
            leveldb_free(errptr);
            throw new InvalidOperationException(message);
        }

        /// <summary>Copies a native buffer of the given length into a new array.</summary>
        public static byte[] Copy(IntPtr ptr, UIntPtr length)
        {
            var result = new byte[(long)length.ToUInt64()];
            if (result.Length > 0) Marshal.Copy(ptr, result, 0, result.Length);
            return result;
        }
    }
}
