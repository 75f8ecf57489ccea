/*
 * Contract for analysing a filter selection and then querying the results as sorted file and
 * folder lists, virtual machine lists, or counts; it is IDisposable, so whoever holds it must
 * dispose it.
 */
using System;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using System.ComponentModel;

namespace GarraLia.RemotingSharedLib
{
    public interface IDiskAnalyser: IDisposable
    {
        void Cancel();
        void CloseAllConnections();
        /// <summary>
        /// Cancellation is reported through the out flag, since the call itself returns nothing.
        /// </summary>
        void AnalyseSelection(IList<FileFilter> fileFilters, out bool cancelled);
        IList<AnalysisResultFileItem> GetFilesAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection);
        IList<AnalysisResultFolderItem> GetFoldersAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection);
        IList<AnalysisResultVirtualMachineItem> GetVirtualMachineAnalysisResult( FileFilter filter);
        long GetFilesAnalysisCount(FileFilter[] filters);
        long GetFoldersAnalysisCount(FileFilter[] filters);
        int GetFoldersFilesCount();
    }
}
