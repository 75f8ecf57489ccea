using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ServiceCommon.Protocols.Data
{
    /// <summary>
    /// Holds one data block with its hash. The hex form of the hash is cached when first asked for.
    /// </summary>
    public class BlockData
    {
        private string _hash = "";
        private byte[] _hashb;

        public byte[] Hash
        {
            get => _hashb;
            // Clears the cached hex so ToString computes it again from the new bytes.
            set
            {
                _hashb = value;
                _hash = "";
            }
        }

        public byte[] RawBlock { get; set; }
        public int OriginalSize { get; set; }

        public override string ToString()
        {
            // Returns an empty string while Hash is null.
            if (string.IsNullOrEmpty(_hash) && Hash != null)
                _hash = Hash.ToHex();
            return _hash;
        }
        public static string HashToString(byte[] hash)
        {
            return hash.ToHex();
        }
    }
}
