// Stand-in for the LevelDB .NET binding: a batch of puts written at once by DB.Write,
// held in LevelDB's native leveldb_writebatch_t.
using System;

namespace LevelDB
{
    public class WriteBatch : IDisposable
    {
        internal IntPtr Handle { get; private set; } = Native.leveldb_writebatch_create();

        public void Put(byte[] key, byte[] value)
        {
            Native.leveldb_writebatch_put(Handle, key, (UIntPtr)key.Length, value, (UIntPtr)value.Length);
        }

        public void Dispose()
        {
            if (Handle == IntPtr.Zero) return;
            Native.leveldb_writebatch_destroy(Handle);
            Handle = IntPtr.Zero;
        }
    }
}
