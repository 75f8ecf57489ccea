using System;
using System.IO;
using System.IO.Compression;

namespace GarraLia.IOSystem.FileSystem
{
    /// <summary>
    /// A read-only stream over a zip archive holding one file: Open writes the input into a temporary
    /// archive in the given folder, with the original file name and modification date on the entry.
    /// Disposing the stream deletes the archive.
    /// </summary>
    public class ZipStream : Stream
    {
        private FileStream _archive;
        private string _archivePath;

        public void Open(Stream inputStream, string originalFile, string tempFolder, DateTime modificationDate)
        {
            Directory.CreateDirectory(tempFolder);
            _archivePath = Path.Combine(tempFolder, Guid.NewGuid().ToString("N") + ".zip");
            using (var file = new FileStream(_archivePath, FileMode.CreateNew, FileAccess.Write))
            using (var zip = new ZipArchive(file, ZipArchiveMode.Create))
            {
                var entry = zip.CreateEntry(Path.GetFileName(originalFile), CompressionLevel.Optimal);
                entry.LastWriteTime = modificationDate;
                using (var entryStream = entry.Open())
                    inputStream.CopyTo(entryStream);
            }
            _archive = new FileStream(_archivePath, FileMode.Open, FileAccess.Read);
        }

        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => false;
        public override long Length => _archive.Length;

        public override long Position
        {
            get { return _archive.Position; }
            set { _archive.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count) => _archive.Read(buffer, offset, count);

        public override long Seek(long offset, SeekOrigin origin) => _archive.Seek(offset, origin);

        public override void Flush()
        {
        }

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing && _archive != null)
            {
                _archive.Dispose();
                _archive = null;
                File.Delete(_archivePath);
            }
            base.Dispose(disposing);
        }
    }
}
