/*
 * Protects local secrets with the platform's ProtectedData API at machine scope, and turns
 * "server" strings into and out of five nested layers of Base64. The string form of LocalDecrypt
 * falls back to ServerDecrypt when ProtectedData rejects the input, so callers can pass either
 * format to it. The class also creates CryptoService instances from a key and a backup
 * configuration.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using GarraLia.ServiceCommon.Services;

namespace GarraLia.IOSystem.Services {
    public class CryptoManager : ICryptoManager {
        /// <summary>
        /// Extra entropy for every Protect and Unprotect call; data protected with one array can
        /// only be unprotected with the same array.
        /// </summary>
        private readonly byte[] Entropy = {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// With machine scope, any process on this machine can unprotect the data, but it cannot be
        /// unprotected on a different machine.
        /// </summary>
        private const DataProtectionScope DpScope = DataProtectionScope.LocalMachine;

        public string LocalEncrypt(string plainText) {
            // Both null and "" return "".
            if (string.IsNullOrEmpty(plainText)) {
                return string.Empty;
            }

            // The text is stored as UTF-16 bytes, so LocalDecrypt must decode with the same
            // encoding.
            var plainBuffer = Encoding.Unicode.GetBytes(plainText);
            return Convert.ToBase64String(ProtectedData.Protect(plainBuffer, Entropy, DpScope));
        }

        public byte[] LocalEncrypt(byte[] plainBuffer) {
            return ProtectedData.Protect(plainBuffer, Entropy, DpScope);
        }

        public string LocalDecrypt(string cipherText) {
            try {
                if (string.IsNullOrEmpty(cipherText)) {
                    return string.Empty;
                }

                var bytes = Convert.FromBase64String(cipherText);
                var plainBuffer = ProtectedData.Unprotect(bytes, Entropy, DpScope);
                return Encoding.Unicode.GetString(plainBuffer);
            } catch (CryptographicException) {
                // Only ProtectedData failures reach this fallback. A malformed Base64 input throws
                // FormatException above, and that exception is not caught.
                return ServerDecrypt(cipherText);
            }
        }

        public byte[] LocalDecrypt(byte[] plainBuffer) {
            return ProtectedData.Unprotect(plainBuffer, Entropy, DpScope);
        }

        public string ServerEncrypt(string txt) {
            if (string.IsNullOrEmpty(txt)) {
                return string.Empty;
            }

            var encrypted = txt;
            // Each round Base64-encodes the previous round's UTF-8 bytes, so the length grows
            // about 4/3 per round. For example, "a" becomes "YQ==" after one round and "WVE9PQ=="
            // after two.
            for (var i = 0; i < 5; ++i) {
                encrypted = Convert.ToBase64String(Encoding.UTF8.GetBytes(encrypted));
            }

            return encrypted;
        }

        public string ServerDecrypt(string encrypted) {
            if (string.IsNullOrEmpty(encrypted)) {
                return string.Empty;
            }

            var plainText = encrypted;
            // This undoes exactly the five rounds of ServerEncrypt. Input with fewer layers throws
            // FormatException in some round or decodes to unrelated text.
            for (var i = 0; i < 5; ++i) {
                plainText = Encoding.UTF8.GetString(Convert.FromBase64String(plainText));
            }

            return plainText;
        }

        public ICryptoService CreateCryptoService(string cypherKey, RemotingSharedLib.Business.BackupConfig config) {
            return new CryptoService(cypherKey, config);
        }
    }
}
