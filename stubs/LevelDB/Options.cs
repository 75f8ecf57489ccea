// Stand-in for the LevelDB .NET binding: the open options that GarraLia.DataAccess sets
// (CreateIfMissing, CompressionLevel), applied to LevelDB's native options when a DB opens.
namespace LevelDB
{
    public enum CompressionLevel
    {
        NoCompression = 0,
        SnappyCompression = 1
    }

    public class Options
    {
        public bool CreateIfMissing { get; set; }

        public CompressionLevel CompressionLevel { get; set; } = CompressionLevel.SnappyCompression;
    }
}
