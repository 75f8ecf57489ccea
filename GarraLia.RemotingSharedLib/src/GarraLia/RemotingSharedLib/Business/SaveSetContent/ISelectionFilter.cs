/*
 * Pairs a filter string with the item path it applies to.
 */
namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    public interface ISelectionFilter
    {
        string Filter { get; set; }

        string ItemPath { get; set; }
    }
}
