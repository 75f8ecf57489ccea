// Stand-in for the LevelDB .NET binding: an open LevelDB database (get, batch write, enumeration
// in key order, close), handed on to LevelDB's C API in Debian's libleveldb1d.
using System;
using System.Collections;
using System.Collections.Generic;

namespace LevelDB
{
    public class DB : IEnumerable<KeyValuePair<byte[], byte[]>>
    {
        private IntPtr _handle;

        public DB(Options options, string name)
        {
            var nativeOptions = Native.leveldb_options_create();
            try
            {
                Native.leveldb_options_set_create_if_missing(nativeOptions, (byte)(options.CreateIfMissing ? 1 : 0));
                Native.leveldb_options_set_compression(nativeOptions, (int)options.CompressionLevel);
                var error = IntPtr.Zero;
                _handle = Native.leveldb_open(nativeOptions, name, ref error);
                Native.Check(error);
            }
            finally
            {
                Native.leveldb_options_destroy(nativeOptions);
            }
        }

        /// <summary>The value stored under the key, or null when the key is absent.</summary>
        public byte[] Get(byte[] key)
        {
            var options = Native.leveldb_readoptions_create();
            try
            {
                var error = IntPtr.Zero;
                var value = Native.leveldb_get(_handle, options, key, (UIntPtr)key.Length, out var length, ref error);
                Native.Check(error);
                if (value == IntPtr.Zero) return null;
                var result = Native.Copy(value, length);
                Native.leveldb_free(value);
                return result;
            }
            finally
            {
                Native.leveldb_readoptions_destroy(options);
            }
        }

        public void Write(WriteBatch batch)
        {
            var options = Native.leveldb_writeoptions_create();
            try
            {
                var error = IntPtr.Zero;
                Native.leveldb_write(_handle, options, batch.Handle, ref error);
                Native.Check(error);
            }
            finally
            {
                Native.leveldb_writeoptions_destroy(options);
            }
        }

        public void Close()
        {
            if (_handle == IntPtr.Zero) return;
            Native.leveldb_close(_handle);
            _handle = IntPtr.Zero;
        }

        /// <summary>
        /// Enumerates every entry in key order. The native iterator is made here, so it reads the
        /// database as it is now, whenever the enumeration runs.
        /// </summary>
        public IEnumerator<KeyValuePair<byte[], byte[]>> GetEnumerator() => new Enumerator(_handle);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private sealed class Enumerator : IEnumerator<KeyValuePair<byte[], byte[]>>
        {
            private IntPtr _options;
            private IntPtr _iterator;
            private bool _started;

            public Enumerator(IntPtr db)
            {
                _options = Native.leveldb_readoptions_create();
                _iterator = Native.leveldb_create_iterator(db, _options);
            }

            public KeyValuePair<byte[], byte[]> Current { get; private set; }

            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                if (_iterator == IntPtr.Zero) return false;
                if (_started) Native.leveldb_iter_next(_iterator);
                else Native.leveldb_iter_seek_to_first(_iterator);
                _started = true;

                if (Native.leveldb_iter_valid(_iterator) == 0) return false;
                var key = Native.leveldb_iter_key(_iterator, out var keyLength);
                var value = Native.leveldb_iter_value(_iterator, out var valueLength);
                Current = new KeyValuePair<byte[], byte[]>(Native.Copy(key, keyLength), Native.Copy(value, valueLength));
                return true;
            }

            public void Reset() => _started = false;

            public void Dispose()
            {
                if (_iterator == IntPtr.Zero) return;
                Native.leveldb_iter_destroy(_iterator);
                Native.leveldb_readoptions_destroy(_options);
                _iterator = IntPtr.Zero;
            }
        }
    }
}
