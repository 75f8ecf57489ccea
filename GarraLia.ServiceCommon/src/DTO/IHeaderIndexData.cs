/*
 * Describes an entry by index, position and size, which IHeaderContentReader takes to seek and
 * read content.
 */
namespace GarraLia.ServiceCommon.DTO
{
    public interface IHeaderIndexData
    {
        int Index { get; set; }
        int Position { get; set; }
        int Size { get; set; }
        byte[] ToArray();
    }
}
