/*
 * Report action codes with explicit, non-contiguous values; RestorationsInfo also handles the
 * unnamed codes 13 and 14 by casting them.
 */
namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    public enum ReportActionMode
    {
        FilesScanned = 1,
        FilesNew = 2,
        FilesModified = 3,
        FilesFailed = 8,
        FilesTotal = 11
    }
}
