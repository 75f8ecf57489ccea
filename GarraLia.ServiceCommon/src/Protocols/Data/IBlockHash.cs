namespace GarraLia.ServiceCommon.Protocols.Data
{
    /// <summary>
    /// A block hash and where its data lies in a content file; GetValue gives the stored form
    /// of the location (see BlockHash).
    /// </summary>
    public interface IBlockHash
    {
        byte[] Hash { get; set; }
        int ContentId { get; set; }
        int Offset { get; set; }
        int Length { get; set; }
        int SourceLength { get; set; }
        byte[] GetValue();
    }
}
