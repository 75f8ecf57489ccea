/*
 * Symmetric encryption, gzip compression and hashing for backup data, set up from a BackupConfig
 * and a key string. The constructor checks the algorithm, key, mode and padding and fixes them on
 * one shared cipher instance. Each encrypt or decrypt call then builds a fresh transform through
 * CreateCryptoTransform, which derives the key from the key string and the given salt and also
 * uses that salt as the IV. String encryption stores a random 16-byte IV ahead of the cipher text,
 * while the byte-array methods take the salt from the caller, who must pass the same salt to
 * decrypt.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using GarroTia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.Services;

namespace GarroTia.IOSystem
{
    public class CryptoService : ICryptoService
    {
        /// <summary>
        /// One shared instance serves all Hash overloads and HashLength.
        /// </summary>
        private readonly HashAlgorithm _hashAlgorithm;
        private readonly string _cypherKey;
        private readonly BackupConfig _config;
        private readonly SymmetricAlgorithm _cipherAlgorithm;

        /// <summary>
        /// Checks run in this order: cipher name, non-empty key, a mode name that parses as
        /// CipherMode, then padding; the first failure throws ArgumentException.
        /// </summary>
        public CryptoService(string cypherKey, BackupConfig config)
        {
            _cipherAlgorithm = SymmetricAlgorithm.Create(config.CipherAlgo);
            if (_cipherAlgorithm == null)
            {
                throw new ArgumentException("Invalid cipher algorithm");
            }

            if (string.IsNullOrEmpty(cypherKey))
            {
                throw new ArgumentException("Cipher key is not initialised");
            }

            CipherMode cipherMode;
            if (!Enum.TryParse(config.CipherMode, out cipherMode))
            {
                throw new ArgumentException("Invalid cipher mode");
            }

            // Only the name PKCS5Padding is accepted, in any case, and it is mapped to
            // PaddingMode.PKCS7 below.
            if (!string.Equals(config.CipherPadding, "PKCS5Padding", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new ArgumentException("Invalid padding mode");
            }

            _cipherAlgorithm.Mode = cipherMode;
            _cipherAlgorithm.Padding = PaddingMode.PKCS7;
            _cipherAlgorithm.KeySize = config.CipherKeySize;

            _cypherKey = cypherKey;
            _config = config;

            _hashAlgorithm = HashAlgorithm.Create(config.HashType);
        }

        public string Encrypt(string input)
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);

            // Initialization vector here is random, and written ahead of the cipher text
            var initializationVector = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(initializationVector);
            }
            using (var msEncrypt = new MemoryStream())
            {
                // The IV is written straight to the memory stream, not through the CryptoStream,
                // so it stays unencrypted at the front of the output.
                msEncrypt.Write(initializationVector, 0, initializationVector.Length);
                using (var encryptor = CreateCryptoTransform(initializationVector, true))
                using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    csEncrypt.Write(inputBytes, 0, inputBytes.Length);
                }
                // ToArray runs only after the CryptoStream is disposed, so the final padded block
                // is included in the Base64 result.
                return Convert.ToBase64String(msEncrypt.ToArray());
            }
        }

        public string Decrypt(string input)
        {
            // Initialization vector here is read from ahead of the cipher text
            var inputBytes = Convert.FromBase64String(input);
            var initializationVector = new byte[16];
            // Fewer than 16 decoded bytes make this copy throw; everything after the first 16
            // bytes is read as cipher text.
            Array.Copy(inputBytes, initializationVector, initializationVector.Length);

            using (var msDecrypt = new MemoryStream(inputBytes, initializationVector.Length, inputBytes.Length - initializationVector.Length))
            using (var msOutput = new MemoryStream())
            {
                using (var decryptor = CreateCryptoTransform(initializationVector, false))
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    int readByte;
                    // Reads one byte at a time until the CryptoStream reports the end; the
                    // decryptor strips the padding, so msOutput holds only the UTF-8 text bytes.
                    while ((readByte = csDecrypt.ReadByte()) != -1)
                    {
                        msOutput.WriteByte((byte)readByte);
                    }
                }

                return Encoding.UTF8.GetString(msOutput.ToArray());
            }
        }

        public byte[] CompressAndEncrypt(byte[] input, byte[] salt)
        {
            return CompressAndEncrypt(input, 0, input.Length, salt);
        }

        /// <summary>
        /// Data flows through gzip, then the cipher, then memory. The innermost using disposes gzip
        /// first, which flushes the compressed bytes into the CryptoStream; disposing the
        /// CryptoStream then writes the final padded block before ToArray. The initial capacity is
        /// input.Length even when count is smaller.
        /// </summary>
        public byte[] CompressAndEncrypt(byte[] input, int offset, int count, byte[] salt)
        {
            using (var msOutput = new MemoryStream(input.Length))
            {
                using (var encryptor = CreateCryptoTransform(salt, true))
                using (var csEncrypt = new CryptoStream(msOutput, encryptor, CryptoStreamMode.Write))
                using (var gzipStream = new GZipStream(csEncrypt, CompressionLevel.Fastest, true))
                {
                    gzipStream.Write(input, offset, count);
                }
                return msOutput.ToArray();
            }
        }

        public byte[] DecryptAndDecompress(byte[] input, byte[] salt)
        {
            // Reverses CompressAndEncrypt with the same salt: the bytes are decrypted, then
            // decompressed into msOutput, whose initial capacity is BlockLength cast to int.
            using (var msOutput = new MemoryStream((int)_config.BlockLength))
            using (var msInput = new MemoryStream(input))
            using (var decryptor = CreateCryptoTransform(salt, false))
            using (var csDecrypt = new CryptoStream(msInput, decryptor, CryptoStreamMode.Read))
            using (var gzipStream = new GZipStream(csDecrypt, CompressionMode.Decompress, true))
            {
                gzipStream.CopyTo(msOutput);
                return msOutput.ToArray();
            }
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

        /// <summary>
        /// Returns a new instance on each call, whereas the Hash overloads share _hashAlgorithm.
        /// </summary>
        public HashAlgorithm GetHashAlgorithm()
        {
            return HashAlgorithm.Create(_config.HashType);
        }

        /// <summary>
        /// Both gzip wrappers leave the wrapped stream open when disposed, so the caller must still
        /// dispose that stream.
        /// </summary>
        public Stream GetCompressorStream(Stream stream)
        {
            return new GZipStream(stream, CompressionLevel.Fastest, true);
        }

        public Stream GetDecompressorStream(Stream stream)
        {
            return new GZipStream(stream, CompressionMode.Decompress, true);
        }

        public int HashLength
        {
            get
            {
                // HashSize is given in bits; for example, a 256-bit hash gives 32.
                return _hashAlgorithm.HashSize/8;
            }
        }

        private ICryptoTransform CreateCryptoTransform(byte[] salt, bool forEncryption)
        {
            // Key derivation runs with one iteration and yields CipherKeySize / 8 bytes, for
            // example 32 bytes for a key size of 256; the same salt is then passed as the IV.
            var pdb = new Rfc2898DeriveBytes(_cypherKey, salt, 1);
            var key = pdb.GetBytes(_config.CipherKeySize / 8);

            if (!forEncryption)
                return _cipherAlgorithm.CreateDecryptor(key, salt);
            else
                return _cipherAlgorithm.CreateEncryptor(key, salt);
        }
    }
}
