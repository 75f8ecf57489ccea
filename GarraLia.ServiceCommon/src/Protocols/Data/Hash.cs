/*
 * Two hash records with the same layout, one for each interface, pack four integers into a buffer
 * and rebuild themselves from one. The hash bytes are not in the buffer. FromBuffer takes them as
 * a separate argument, so whatever keeps the buffer must also keep the hash that goes with it.
 */
using System.IO;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.ServiceCommon.Protocols.Data
{
    public class BlockHash : IBlockHash
    {
        public byte[] Hash { get; set; }
        public int ContentId { get; set; }
        public int Offset { get; set; }
        public int Length { get; set; }
        public int SourceLength { get; set; }

        /// <summary>
        /// Writes ContentId, Offset, Length and SourceLength as four little-endian Int32 values, 16
        /// bytes in all; for example, ContentId 1 starts the buffer with 01 00 00 00.
        /// </summary>
        public byte[] GetValue()
        {
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                writer.Write(ContentId);
                writer.Write(Offset);
                writer.Write(Length);
                writer.Write(SourceLength);
                return ms.ToArray();
            }
        }

        public static IBlockHash FromBuffer(byte[] hash, byte[] buffer)
        {
            var hif = new BlockHash() { Hash = hash };
            using (var ms = new MemoryStream(buffer))
            using (var reader = new BinaryReader(ms))
            {
                // Reads in the same order that GetValue writes. A buffer shorter than 16 bytes
                // makes ReadInt32 throw EndOfStreamException, and bytes past the sixteenth are
                // ignored.
                hif.ContentId = reader.ReadInt32();
                hif.Offset = reader.ReadInt32();
                hif.Length = reader.ReadInt32();
                hif.SourceLength = reader.ReadInt32();
                return hif;
            }
        }
    }

    /// <summary>
    /// Uses the same buffer layout as BlockHash, so each type's FromBuffer can read the other's
    /// GetValue output.
    /// </summary>
    public class SequenceHash : ISequenceHash
    {
        public byte[] Hash { get; set; }
        public int ContentId { get; set; }
        public int Offset { get; set; }
        public int Length { get; set; }
        public int SourceLength { get; set; }

        public byte[] GetValue()
        {
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                writer.Write(ContentId);
                writer.Write(Offset);
                writer.Write(Length);
                writer.Write(SourceLength);
                return ms.ToArray();
            }
        }

        public static ISequenceHash FromBuffer(byte[] hash, byte[] buffer)
        {
            var hif = new SequenceHash() { Hash = hash };
            using (var ms = new MemoryStream(buffer))
            using (var reader = new BinaryReader(ms))
            {
                hif.ContentId = reader.ReadInt32();
                hif.Offset = reader.ReadInt32();
                hif.Length = reader.ReadInt32();
                hif.SourceLength = reader.ReadInt32();
                return hif;
            }
        }
    }
}
