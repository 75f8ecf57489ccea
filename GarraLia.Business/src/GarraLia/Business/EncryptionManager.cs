using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using GarraLia.ServiceCommon.SystemIO;

namespace GarraLia.Business
{
    /// <summary>
    /// An encryption manager will generate the owner objects for encrypting and decrypting a specific backup or restore session.
    /// </summary>
    public class EncryptionManager
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;

        /// <param name="key">The key string.</param>
        /// <param name="iv">The iv string.</param>
        /// <param name="useV4Encoding">Indicate if this encoding take care of the V4 file Encoding.</param>
        public EncryptionManager(string key, string iv, bool useV4Encoding)
        {
            // The extra comparison with "" adds nothing, since IsNullOrEmpty already rejects the
            // empty string.
            if (string.IsNullOrEmpty(key) || ""==key) throw new ArgumentException("key is mandatory");
            if (string.IsNullOrEmpty(iv) || ""==iv) throw new ArgumentException("iv is mandatory");

            // The same key text gives different bytes under the system ANSI code page and under
            // UTF-8, so data written with one setting decrypts only with the same setting.
            Encoding encoding = useV4Encoding ? Encoding.Default : Encoding.UTF8;

            _key = encoding.GetBytes(key);
            _iv = encoding.GetBytes(iv);
        }

        /// <summary>
        /// Create a stream that will encrypt the underlying <paramref name="stream"/>.
        /// </summary>
        /// <param name="stream">is the underlying stream.</param>
        /// <param name="forWrite">true if we write, false for reading.</param>
        /// <param name="forEncryption">true for encryption, false for decryption.</param>
        public Stream GetCipherStream(Stream stream, bool forWrite, bool forEncryption)
        {           
            // Each call builds its own algorithm and transform, so several streams from one
            // manager share no cipher state.
            return new CipherStreamWithLength(stream, forEncryption, _key, _iv);
        }

        /// <summary>
        /// A stream that can encrypt and decrypt an underlying stream
        /// </summary>
        private class CipherStreamWithLength : Stream, IsRewindable
        {
            /// <summary>
            /// The stream that will be accessed to read and write.
            /// </summary>
            private CryptoStream _cipherStream;

            /// <summary>
            /// The underlying stream containing the encrypted data.
            /// </summary>
            private readonly Stream _originalStream;
            private readonly CryptoStreamMode _cryptoStreamMode;
            private readonly ICryptoTransform _cryptoTransform;
            private readonly SymmetricAlgorithm _cipherAlgorithm;
            /// <summary>
            /// Construct a stream that will access the underlying <paramref name="originalStream"/> for reading
            /// or writing, and that will take care of encryption/decryption with the provided <paramref name="key"/>
            /// and <paramref name="iv"/>
            /// </summary>
            /// <param name="forEncryption">true if this stream is here to encrypt, false if used to decrypt.</param>
            public CipherStreamWithLength(Stream originalStream, bool forEncryption, byte[] key, byte[] iv)
            {
                _originalStream = originalStream;
                // Encryption writes through to the underlying stream, and decryption reads from
                // it.
                _cipherAlgorithm = new AesCounterMode();
                _cryptoTransform = forEncryption ? _cipherAlgorithm.CreateEncryptor(key, iv) : _cipherAlgorithm.CreateDecryptor(key, iv);
                _cryptoStreamMode = forEncryption ? CryptoStreamMode.Write : CryptoStreamMode.Read;
                _cipherStream = new CryptoStream(originalStream, _cryptoTransform, _cryptoStreamMode);
            }

            public override void Flush()
            {
                _cipherStream.Flush();
            }

            /// <summary>
            /// Seek and Position are passed straight to CryptoStream, which does not support
            /// seeking.
            /// </summary>
            public override long Seek(long offset, SeekOrigin origin)
            {
                return _cipherStream.Seek(offset, origin);
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return _cipherStream.Read(buffer, offset, count);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                _cipherStream.Write(buffer, offset, count);
            }

            public override bool CanRead
            {
                get { return _cipherStream.CanRead; }
            }

            public override bool CanSeek
            {
                get { return _cipherStream.CanSeek; }
            }

            public override bool CanWrite
            {
                get { return _cipherStream.CanWrite; }
            }

            /// <summary>
            /// Reports the length of the underlying encrypted stream, not a count of the bytes
            /// passed through.
            /// </summary>
            public override long Length
            {
                get { return _originalStream.Length; }
            }

            public override long Position
            {
                get { return _cipherStream.Position; }
                set { _cipherStream.Position = value; }
            }

            public override void Close()
            {
                _cipherStream.Close();
                base.Close();
            }

            #region Rewindable

            /// <summary>
            /// Seeks the underlying stream back to its start and wraps it again, reusing the same
            /// transform; the old CryptoStream is not closed here.
            /// </summary>
            public void Rewind()
            {
                _originalStream.Seek(0, SeekOrigin.Begin);
                _cipherStream = new CryptoStream(_originalStream, _cryptoTransform, _cryptoStreamMode);
            }

            #endregion

            /// <summary>
            /// Base Dispose runs Close, so the cipher stream is closed before it is disposed here,
            /// and the algorithm is disposed last.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                _cipherStream.Dispose();
                _cipherAlgorithm.Dispose();
            }
        }
    }
}
