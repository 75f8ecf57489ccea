/*
 * Describes a file seen during analysis, linked to its folder both by FolderId and by the
 * Directory object; Extension is read-only, while FileType is settable.
 */
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Data;

namespace GarroTia.RemotingSharedLib.Business.DataAccess
{
    public interface IAnalyserFile : IFilterableFile
    {
        long FileId { get; set; }
        long FolderId { get; set; }
        AnalyserDirectory Directory { get; }

        string Extension { get; }

        string FileType { get; set; }

    }
}
