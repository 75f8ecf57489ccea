/*
 * Holds one block's bytes, hash and original size, and renders the hash as text, caching that text
 * until a new hash is assigned.
 */
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ServiceCommon.Protocols.Data
{
    public class BlockData
    {
        private string _hashHex = "";
        private byte[] _hashBytes;

        public byte[] Hash
        {
            get => _hashBytes;
            set
            {
                _hashBytes = value;
                // Emptying the cache makes the next ToString rebuild the text from the new hash.
                _hashHex = "";
            }
        }

        public byte[] RawBlock { get; set; }
        public int OriginalSize { get; set; }

        public override string ToString()
        {
            // With a null hash the cache stays empty and an empty string is returned.
            if (string.IsNullOrEmpty(_hashHex) && Hash != null)
                _hashHex = Hash.ToHex();
            return _hashHex;
        }
        /// <summary>
        /// Converts a hash on its own, with no BlockData and no caching.
        /// </summary>
        public static string HashToString(byte[] hash)
        {
            return hash.ToHex();
        }
    }
}
