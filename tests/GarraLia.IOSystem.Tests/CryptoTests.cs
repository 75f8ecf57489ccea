using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GarraLia.IOSystem.Services;
using GarraLia.RemotingSharedLib.Business;
using Xunit;

namespace GarraLia.IOSystem.Tests
{
    /// <summary>
    /// Block encryption as a backup and a restore use it, with a configuration shaped like the
    /// storage server's BackupConfig.
    /// </summary>
    public class CryptoTests
    {
        private static BackupConfig ServerConfig(string algo = "AES", string mode = "CBC", string padding = "PKCS5Padding") => new BackupConfig
        {
            HashType = "MD5",
            CipherAlgo = algo,
            CipherMode = mode,
            CipherPadding = padding,
            CipherKeySize = 256,
            BlockLength = 65536
        };

        [Fact]
        public void BlockRoundTripsAndIsHashedWithTheServerHash()
        {
            var service = new CryptoService("account key", ServerConfig());
            var block = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("block data ", 200)));
            var hash = service.Hash(block);

            var cipher = service.CompressAndEncrypt(block, hash);

            Assert.Equal(MD5.Create().ComputeHash(block), hash);
            Assert.Equal(16, service.HashLength);
            Assert.NotEqual(block, cipher);
            Assert.Equal(block, service.DecryptAndDecompress(cipher, hash));
            Assert.Equal("secret", service.Decrypt(service.Encrypt("secret")));
        }

        [Fact]
        public void SameStringEncryptsToDifferentTextsThatReadBack()
        {
            var service = new CryptoService("account key", ServerConfig());

            var first = service.Encrypt("secret");
            var second = service.Encrypt("secret");

            Assert.NotEqual(first, second);
            Assert.Equal("secret", service.Decrypt(first));
            Assert.Equal("secret", service.Decrypt(second));
        }

        [Fact]
        public void BlockOfAnotherKeyIsRefused()
        {
            var block = Encoding.UTF8.GetBytes("block data");
            var salt = new byte[16];
            var cipher = new CryptoService("other key", ServerConfig()).CompressAndEncrypt(block, salt);

            Assert.Throws<CryptographicException>(() => new CryptoService("account key", ServerConfig()).DecryptAndDecompress(cipher, salt));
        }

        [Fact]
        public void BlockEncryptedWithAnEmptyKeyIsStillRead()
        {
            var block = Encoding.UTF8.GetBytes("block data");
            var salt = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            var emptyKeyCipher = EncryptWithEmptyKey(block, salt);

            Assert.Equal(block, new CryptoService("account key", ServerConfig()).DecryptAndDecompress(emptyKeyCipher, salt));
        }

        [Theory]
        [InlineData("NoSuchCipher", "CBC", "PKCS5Padding", "account key")]
        [InlineData("AES", "CBC", "PKCS5Padding", "")]
        [InlineData("AES", "XYZ", "PKCS5Padding", "account key")]
        [InlineData("AES", "CBC", "NoPadding", "account key")]
        public void InvalidConfigurationIsRejected(string algo, string mode, string padding, string key)
        {
            Assert.Throws<ArgumentException>(() => new CryptoService(key, ServerConfig(algo, mode, padding)));
        }

        [Fact]
        public void LocalSecretsRoundTripAndServerFormIsReadBack()
        {
            var manager = new CryptoManager();

            Assert.Equal("token", manager.LocalDecrypt(manager.LocalEncrypt("token")));
            // A value that is not machine-protected is read in the server form.
            Assert.Equal("password", manager.LocalDecrypt(manager.ServerEncrypt("password")));
        }

        /// <summary>
        /// What a client with an empty cipher key wrote: AES-CBC over GZip, key derived from "".
        /// </summary>
        private static byte[] EncryptWithEmptyKey(byte[] block, byte[] salt)
        {
            using (var aes = Aes.Create())
            using (var ms = new System.IO.MemoryStream())
            {
                aes.KeySize = 256;
                var key = new Rfc2898DeriveBytes("", salt, 1).GetBytes(32);
                using (var cs = new CryptoStream(ms, aes.CreateEncryptor(key, salt), CryptoStreamMode.Write))
                using (var zip = new System.IO.Compression.GZipStream(cs, System.IO.Compression.CompressionLevel.Fastest, true))
                    zip.Write(block, 0, block.Length);
                return ms.ToArray();
            }
        }
    }
}
