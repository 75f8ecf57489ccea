using System;
using System.IO;

namespace GarraLia.ServiceCommon.DTO
{
    /// <summary>
    /// HeaderIndex data object.
    /// </summary>
    [Serializable]
    public class HeaderIndexData : IHeaderIndexData
    {
        /// <summary>
        /// Gets or sets index value.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets position value.
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Gets or sets size value.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Serialize to bytes array.
        /// </summary>
        /// <returns>The array of serialized bytes.</returns>
        public byte[] ToArray()
        {
            // Layout is three little-endian Int32 values in the order Index, Position, Size, 12
            // bytes in all. FromArray reads them back in the same order.
            var memoryStream = new MemoryStream();
            var writer = new BinaryWriter(memoryStream);
            writer.Write(Index);
            writer.Write(Position);
            writer.Write(Size);
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Create HeaderIndex data from array of bytes.
        /// </summary>
        /// <param name="bytes">input bytes.</param>
        /// <returns>Instance of HeaderIndexData.</returns>
        public static HeaderIndexData FromArray(byte[] bytes)
        {
            // A null input gives null, but an array shorter than 12 bytes makes the reads throw
            // EndOfStreamException.
            if (bytes == null)
            {
                return null;
            }

            using (var reader = new BinaryReader(new MemoryStream(bytes)))
            {
                return new HeaderIndexData
                {
                    Index = reader.ReadInt32(),
                    Position = reader.ReadInt32(),
                    Size = reader.ReadInt32()
                };
            }
        }
    }
}
