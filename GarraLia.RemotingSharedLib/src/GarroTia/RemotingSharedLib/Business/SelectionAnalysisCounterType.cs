/*
 * Keys of the counter dictionary returned by AnalyzeSelection, from total size to large file
 * count.
 */
namespace GarroTia.RemotingSharedLib.Business
{
    public enum SelectionAnalysisCounterType
    {
        Size,
        PathTooLong,
        Music,
        PicturesAndVideo,
        AccessDeniedFolders,
        AccessDeniedFiles,
        System,
        LargeFileCount
    }
}
