/*
 * Describes a folder seen during analysis, with an id that files point back to through their own
 * FolderId, a path, an optional modification time and a file count.
 */
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Data;
using System;

namespace GarroTia.RemotingSharedLib.Business.DataAccess
{
    public interface IAnalyserDirectory : IFilterableDirectory
    {
        long FolderId { get; set; }

        string Path { get; set; }
        string Name { get; }
        DateTime? ModificationTime { get; set; }

        long FilesCount { get; set; }
    }
}
