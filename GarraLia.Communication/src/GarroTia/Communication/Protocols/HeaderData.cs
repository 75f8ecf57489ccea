/*
 * Holds a hash with a size and a long position.
 */
namespace GarroTia.Communication.Protocols
{
    public class HeaderData
    {
        public byte[] Hash { get; set; }
        public int Size { get; set; }
        public long Position { get; set; }
    }
}
