/*
 * Declares the records that analysis code handles for directories, files and virtual machines.
 * Directories and files also take on the filtering contracts from SaveSetContent, and both expose
 * a FolderId. The virtual machine record stands alone.
 */
using System;

namespace GarraLia.RemotingSharedLib.Business.DataAccess
{
    public interface IAnalyserDirectory : GarraLia.RemotingSharedLib.Business.SaveSetContent.IFilterableDirectory, GarraLia.RemotingSharedLib.Business.SaveSetContent.IFilterable
    {
        long FolderId { get; set; }
        string Path { get; set; }
        string Name { get; }
        DateTime? ModificationTime { get; set; }
        long FilesCount { get; set; }
    }

    public interface IAnalyserFile : GarraLia.RemotingSharedLib.Business.SaveSetContent.IFilterableFile, GarraLia.RemotingSharedLib.Business.SaveSetContent.IFilterable
    {
        long FileId { get; set; }
        long FolderId { get; set; }
        /// <summary>
        /// Typed as the concrete AnalyserDirectory rather than IAnalyserDirectory, so implementers
        /// are bound to that class.
        /// </summary>
        AnalyserDirectory Directory { get; }
        string Extension { get; }
        string FileType { get; set; }
    }

    public interface IAnalyserVirtualMachine
    {
        long VirtualMachineId { get; set; }
        string Name { get; set; }
        string Path { get; set; }

        bool IsCBTEnabled { get; set; }
        bool IsToolsInstalled { get; set; }
    }
}
