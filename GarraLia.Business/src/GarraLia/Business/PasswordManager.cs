using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business.Preferences;
using Unity;

namespace GarraLia.Business
{
    /// <summary>
    /// Encrypts the passwords kept in the configuration (hypervisor, Oracle, impersonation). By
    /// default the key is the user's encryption pass phrase, kept locally encrypted in the
    /// preferences; the import/export file uses the key its user gives instead. The text produced
    /// is Base64 of a random salt, a random IV and the AES cipher text, the AES key being derived
    /// from the key text and the salt; so only the same key text reads it back.
    /// </summary>
    public class PasswordManager
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        [Dependency]
        public IPreferencesManager Preferences { get; set; }

        [Dependency]
        public IServicePlatformFactory PlatformFactory { get; set; }

        private string PassPhrase
        {
            get { return PlatformFactory.Crypto.LocalDecrypt(Preferences.LocalPref.EncryptionCipherKey); }
        }

        public string Encrypt(string text)
        {
            return EncryptWithKey(text, PassPhrase);
        }

        public string Decrypt(string text)
        {
            return DecryptWithKey(text, PassPhrase);
        }

        /// <summary>
        /// An empty text stays empty, so an unset password is kept unset.
        /// </summary>
        public string EncryptWithKey(string text, string key)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var salt = new byte[SaltSize];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }

            using (var aes = CreateAes(key, salt))
            using (var output = new MemoryStream())
            {
                aes.GenerateIV();
                output.Write(salt, 0, salt.Length);
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var cryptoStream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var plain = Encoding.UTF8.GetBytes(text);
                    cryptoStream.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// A wrong key or a text not made by EncryptWithKey throws a CryptographicException or a
        /// FormatException.
        /// </summary>
        public string DecryptWithKey(string text, string key)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var data = Convert.FromBase64String(text);
            var salt = new byte[SaltSize];
            Array.Copy(data, salt, SaltSize);

            using (var aes = CreateAes(key, salt))
            {
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, SaltSize, iv, 0, iv.Length);
                aes.IV = iv;
                var offset = SaltSize + iv.Length;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(data, offset, data.Length - offset);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes(string key, byte[] salt)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("key is mandatory");

            var aes = Aes.Create();
            using (var derive = new Rfc2898DeriveBytes(key, salt, Iterations))
            {
                aes.Key = derive.GetBytes(32);
            }
            return aes;
        }
    }
}
