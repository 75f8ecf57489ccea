using System.IO;
using System.Security.Cryptography;

namespace GarraLia.Communication
{
    /// <summary>
    /// Also keeps a copy of the final hash in Result.
    /// </summary>
    internal class UploadHashStream : Utils.IO.HashStream
    {
        private readonly MemoryStream _hashResultStream;
        private readonly HashAlgorithm _algorithm;

        public UploadHashStream(Stream baseStream, HashAlgorithm algorithm, bool leaveOpen = false) : base(baseStream, algorithm, leaveOpen)
        {
            _algorithm = algorithm;
            _hashResultStream = new MemoryStream();
        }

        public Stream Result
        {
            get { return _hashResultStream; }
        }

        protected override void OnHashComplete()
        {
            CompleteHashStream();
            
            base.OnHashComplete();
        }

        private void CompleteHashStream()
        {
            _hashResultStream.Write(Algorithm.Hash, 0, Algorithm.Hash.Length);
            // Trimming to the hash length and rewinding leaves Result holding exactly the hash
            // bytes, ready to read.
            _hashResultStream.SetLength(Algorithm.Hash.Length);
            _hashResultStream.Position = 0;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Disposed after the base, so Result is kept until the hash stream itself is released.
            _hashResultStream.Dispose();
        }

        public void CompleteHash()
        {
            // An empty final block completes the hash so that Algorithm.Hash can be read.
            _algorithm.TransformFinalBlock(new byte[0], 0, 0);
            CompleteHashStream();
        }
    }
}
