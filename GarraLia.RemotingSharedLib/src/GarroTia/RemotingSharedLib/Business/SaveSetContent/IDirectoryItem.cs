/*
 * Directory item adding a settable Caption to the common item fields.
 */
namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    public interface IDirectoryItem : IItem
    {
        string Caption { get; set; }
    }
}
