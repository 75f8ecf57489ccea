/*
 * Writes the two-file store that HeaderContentReader reads. Each Write adds a raw key and an Int32
 * value length to the header, which starts with a version byte, and the value bytes to the content
 * stream. Open writes either straight to files or to memory buffers. Close deletes the output by
 * default, and Dispose calls it that way, so output is kept only by calling Close(false) first. A
 * failure in Open or Write closes the writer, deleting the files in file mode, and rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IOFile = System.IO.File;

namespace GarraLia.ServiceCommon.SystemIO
{
    public class HeaderContentWriter : IDisposable
    {
        private readonly byte _version;
        private readonly IFileSystem _fileSystem;
        private string _headerFilename;
        private string _contentFilename;

        private Stream _headerStream;
        private Stream _contentStream;

        private BinaryWriter _headerWriter;
        private BinaryWriter _contentWriter;
        private bool _memoryStream;

        public void Dispose()
        {
            if (IsOpen)
                Close();
        }

        /// <summary>
        /// With deleteFiles true, file mode deletes both files and memory mode simply drops its
        /// buffers. With false, memory buffers are copied to the named files and files written
        /// directly are kept.
        /// </summary>
        public void Close(bool deleteFiles = true)
        {
            try
            {
                // if we use memory stream
                if (_memoryStream && !deleteFiles)
                {
                    using (var hs = _fileSystem.File.Create(_headerFilename))
                    {
                        // After writing, the streams stand at their end, so they are rewound
                        // before being copied.
                        _headerStream?.Seek(0, SeekOrigin.Begin);
                        _headerStream?.CopyTo(hs);
                    }
                    using (var cs = _fileSystem.File.Create(_contentFilename))
                    {
                        _contentStream?.Seek(0, SeekOrigin.Begin);
                        _contentStream?.CopyTo(cs);
                    }
                }
                _headerStream?.Dispose();
                _contentStream?.Dispose();
                _headerWriter?.Dispose();
                _contentWriter?.Dispose();
                if (deleteFiles && !_memoryStream)
                {
                    _fileSystem.File.Delete(_headerFilename);
                    _fileSystem.File.Delete(_contentFilename);
                }
            }
            finally
            {
                // Nulling in finally makes IsOpen false even when copying or deleting throws.
                _headerStream = null;
                _contentStream = null;
                _headerWriter = null;
                _contentWriter = null;
            }
        }

        public void Open(string headerFilename, string contentFilename, bool memoryStream = false)
        {
            _headerFilename = headerFilename;
            _contentFilename = contentFilename;
            _memoryStream = memoryStream;
            try
            {
                if (_memoryStream)
                {
                    _headerStream = new MemoryStream(240000);
                    _contentStream = new MemoryStream(10485760);
                }
                else
                {
                    _headerStream = _fileSystem.File.Create(_headerFilename);
                    _contentStream = _fileSystem.File.Create(_contentFilename);
                }
                _headerWriter = new BinaryWriter(_headerStream);
                _contentWriter = new BinaryWriter(_contentStream);
                // The version byte comes first so the reader's Open can return it.
                _headerWriter.Write(_version);
            }
            catch
            {
                // Close with its default deletes any file already created.
                Close();
                throw;
            }
        }

        /// <summary>
        /// Both streams are rewound to 0, so the header starts with its version byte. They stay
        /// owned by the writer and are disposed by Close.
        /// </summary>
        public void GetStreams(out Stream headerStream, out Stream contentStream)
        {
            _headerStream.Flush();
            _contentStream.Flush();
            _headerStream.Position = 0;
            _contentStream.Position = 0;
            headerStream = _headerStream;
            contentStream = _contentStream;
        }

        public void Write(byte[] key, byte[] value)
        {
            try
            {
                // The key has no length prefix, so every key must have the length the reader is
                // given. Example: a 20-byte key and a 300-byte value add 24 header bytes and 300
                // content bytes.
                _headerWriter.Write(key);
                _headerWriter.Write(value.Length);
                _contentWriter.Write(value);
            }
            catch
            {
                Close();
                throw;
            }
        }
        public void Write(byte[] key, Stream value)
        {
            try
            {
                _headerWriter.Write(key);
                // The header records the whole length while CopyTo copies from the current
                // position, so the two agree only when the stream is at position 0.
                _headerWriter.Write((int)value.Length);
                value.CopyTo(_contentStream);
            }
            catch
            {
                Close();
                throw;
            }

        }

        /// <summary>
        /// Counts content bytes written so far; 0 once closed.
        /// </summary>
        public long Length => _contentStream?.Length ?? 0 ;

        public bool IsOpen => ((_headerStream != null) || (_contentStream != null));

        public HeaderContentWriter(byte version, IFileSystem fileSystem)
        {
            _version = version;
            _fileSystem = fileSystem;
        }
    }
}
