/*
 * Serializable enum choosing whether a folder item is being created or renamed.
 */
namespace GarroTia.RemotingSharedLib.Business
{
    [System.Serializable]
    public enum FolderItemEditMode
    {
        Create,
        Rename
    }
}
