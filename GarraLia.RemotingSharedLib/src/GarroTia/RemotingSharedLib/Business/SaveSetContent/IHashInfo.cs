/*
 * Declares a hash record with hash bytes, a content id, an offset and two lengths, plus GetValue
 * returning bytes.
 */
namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
  public interface IHashInfo
    {
        byte[] Hash { get; set; }

        int ContentId { get; set; }

        int Offset { get; set; }

        int Length { get; set; }

        int SourceLength { get; set; }

        byte[] GetValue();
    }
}
