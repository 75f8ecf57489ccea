/*
 * File item adding a long timestamp and a long size to the common item fields.
 */
namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    public interface IFileItem : IItem
    {
        long Time { get; set; }
        long Size { get; set; }
    }
}
