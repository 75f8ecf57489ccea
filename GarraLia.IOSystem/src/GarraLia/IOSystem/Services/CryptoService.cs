/*
 * Encrypts, compresses and hashes data with algorithms named in a BackupConfig, checking the names
 * once in the constructor. Every cipher operation derives a key from the passphrase and a 16-byte
 * salt, and the same salt also serves as the IV. Encrypt and Decrypt handle strings and put the
 * random salt in front of the ciphertext. The block methods take the salt from the caller and gzip
 * the data inside the encryption. DecryptAndDecompress tries three key and key-size combinations
 * in turn, while the Hash overloads share one hash instance.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.Services;

namespace GarraLia.IOSystem.Services
{
    public class CryptoService : ICryptoService
    {
        private readonly HashAlgorithm _hashAlgorithm;
        private readonly string _cypherKey;
        private readonly BackupConfig _config;
        private readonly SymmetricAlgorithm _cipherAlgorithm;

        public CryptoService(string cypherKey, BackupConfig config)
        {
            // SymmetricAlgorithm.Create returns null for an unknown name, hence the check below.
            _cipherAlgorithm = SymmetricAlgorithm.Create(config.CipherAlgo);
            if (_cipherAlgorithm == null)
            {
                throw new ArgumentException("Invalid cipher algorithm");
            }
            if (string.IsNullOrEmpty(cypherKey))
            {
                throw new ArgumentException("Cipher key is not initialised");
            }
            if (!Enum.TryParse(config.CipherMode, out CipherMode mode))
            {
                throw new ArgumentException("Invalid cipher mode");
            }
            // Only "PKCS5Padding" is accepted. It maps to .NET's PKCS7 mode, since PKCS5 is PKCS7
            // applied to 8-byte blocks.
            if (!string.Equals(config.CipherPadding, "PKCS5Padding", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new ArgumentException("Invalid padding mode");
            }
            _cipherAlgorithm.Mode = mode;
            _cipherAlgorithm.Padding = PaddingMode.PKCS7;
            // An unsupported size for the chosen algorithm makes this setter throw
            // CryptographicException.
            _cipherAlgorithm.KeySize = config.CipherKeySize;
            _cypherKey = cypherKey;
            _config = config;
            // This one instance serves all Hash overloads, whereas GetHashAlgorithm builds a new
            // instance on each call.
            _hashAlgorithm = HashAlgorithm.Create(config.HashType);
        }


        public string Encrypt(string input)
        {
            var bytes = Encoding.UTF8.GetBytes(input);
            // A fresh random salt is drawn per call and also used as the IV, so the algorithm's
            // block size must be 16 bytes.
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            using (var ms = new MemoryStream())
            {
                // The salt is stored in clear before the ciphertext, and Decrypt reads it back
                // from the first 16 bytes.
                ms.Write(salt, 0, salt.Length);
                using (var cryptoTransform = CreateCryptoTransform(salt, true, _cypherKey, _config.CipherKeySize))
                using (var cs = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Write))
                {
                    // Disposing the CryptoStream writes the final padded block, so ms.ToArray must
                    // run after this using block ends.
                    cs.Write(bytes, 0, bytes.Length);
                }

                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public string Decrypt(string input)
        {
            var bytes = Convert.FromBase64String(input);
            var salt = new byte[16];
            // Input shorter than 16 bytes makes this copy throw.
            Array.Copy(bytes, salt, salt.Length);
            using (var msInput = new MemoryStream(bytes, salt.Length, bytes.Length - salt.Length))
            using (var msOutput = new MemoryStream())
            {
                using (var cryptoTransform = CreateCryptoTransform(salt, false, _cypherKey, _config.CipherKeySize))
                using (var cs = new CryptoStream(msInput, cryptoTransform, CryptoStreamMode.Read))
                {
                    int data;
                    // Bytes are read one at a time until the stream ends, and padding is removed
                    // on the final block.
                    while ((data = cs.ReadByte()) != -1) {
                        msOutput.WriteByte((byte) data);
                    }
                }

                return Encoding.UTF8.GetString(msOutput.ToArray());
            }
        }


        public byte[] CompressAndEncrypt(byte[] input, byte[] salt)
        {
            return CompressAndEncrypt(input, 0, input.Length, salt);
        }

        public byte[] CompressAndEncrypt(byte[] input, int offset, int count, byte[] salt)
        {
            // The input length only sets the starting capacity, so the output may be larger or
            // smaller.
            using (var ms = new MemoryStream(input.Length))
            {
                using (var cryptoTransform = CreateCryptoTransform(salt, true, _cypherKey, _config.CipherKeySize))
                using (var cs = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Write))
                using (var zipStream = new GZipStream(cs, CompressionLevel.Fastest, true))
                {
                    // The streams are disposed in reverse order: the gzip footer is written first,
                    // then the final cipher block, and only then is the buffer read.
                    zipStream.Write(input, offset, count);
                }

                return ms.ToArray();
            }
        }

        public byte[] DecryptAndDecompress(byte[] input, byte[] salt)
        {
            // The attempts run in a fixed order. Only cryptographic and invalid-data errors move
            // on to the next attempt; any other exception propagates at once.
            for (int retries = 0; retries < 3; retries++)
            {
                try {
                    switch (retries) {
                        case 0: return DecypherBlock(input, salt, _cypherKey, _config.CipherKeySize);
                        case 1: return DecypherBlock(input, salt, "", _config.CipherKeySize); // Some users used empty key by mistake, we detect it to attempt recovery.
                        case 2: return DecypherBlock(input, salt, _cypherKey, 128);  // Data was encrypted with version 4.6.0 or below. We attempt to recover by forcing keysize to 128
                    }

                }
                catch (Exception ex) when (ex is CryptographicException || ex is InvalidDataException) { }
            }
            // This is reached only when all three attempts have failed.
            throw new CryptographicException("Cannot find decypher fallback");
        }

        public byte[] Hash(byte[] input)
        {
            return Hash(input, 0, input.Length);
        }

        public byte[] Hash(byte[] input, int offset, int length)
        {
            return _hashAlgorithm.ComputeHash(input, offset, length);
        }

        public byte[] Hash(Stream input)
        {
            return _hashAlgorithm.ComputeHash(input);
        }

        public HashAlgorithm GetHashAlgorithm()
        {
            // A separate instance lets callers hash incrementally without disturbing the shared
            // _hashAlgorithm.
            return HashAlgorithm.Create(_config.HashType);
        }

        public Stream GetCompressorStream(Stream stream)
        {
            // With leaveOpen set, disposing the returned stream does not close the wrapped stream.
            return new GZipStream(stream, CompressionLevel.Fastest, true);
        }

        public Stream GetDecompressorStream(Stream stream)
        {
            return new GZipStream(stream, CompressionMode.Decompress, true);
        }



        /// <summary>
        /// HashSize is in bits; for example, SHA-256 gives 256 / 8 = 32 bytes.
        /// </summary>
        public int HashLength => _hashAlgorithm.HashSize / 8;

        private ICryptoTransform CreateCryptoTransform(byte[] salt, bool forEncryption, string cypherKey, int keySize)
        {
            // One PBKDF2 iteration (HMAC-SHA1 by default) yields keySize / 8 bytes, for example 32
            // bytes for a 256-bit key. The constructor throws if the salt is shorter than 8 bytes.
            var key = new Rfc2898DeriveBytes(cypherKey, salt, 1).GetBytes(keySize / 8);

            return forEncryption ? _cipherAlgorithm.CreateEncryptor(key, salt) : _cipherAlgorithm.CreateDecryptor(key, salt);
        }

        private byte[] DecypherBlock(byte[] input, byte[] salt, string cypherKey, int cypherKeySize) {
            // The configured block length is only an initial capacity for the output buffer.
            using (var ms = new MemoryStream((int) _config.BlockLength))
            using (var memoryStream = new MemoryStream(input))
            using (var cryptoTransform = CreateCryptoTransform(salt, false, cypherKey, cypherKeySize))
            using (var cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read))
            using (var zipStream = new GZipStream(cryptoStream, CompressionMode.Decompress, true)) {
                // A wrong key usually surfaces here as a padding CryptographicException or an
                // InvalidDataException from the gzip header, which the retry loop catches.
                zipStream.CopyTo(ms);

                return ms.ToArray();
            }
        }
    }
}
