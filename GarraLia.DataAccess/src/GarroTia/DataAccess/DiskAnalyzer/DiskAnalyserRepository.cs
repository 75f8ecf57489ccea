/*
 * Reads disk analysis results for files, folders and virtual machines from the analyser's database
 * connection and its in-memory machine list. File and folder queries start from fixed SQL text,
 * may gain an ORDER BY clause, and run through Dapper. FileFilterAnalyser then narrows the rows in
 * memory before they are materialized. Counts run the unsorted queries and filter in the same way,
 * so each count reads all rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using GarroTia.DataAccess.VirtualMachines;
using GarroTia.RemotingSharedLib.Business.DataAccess;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Utils;
using Dapper;

namespace GarroTia.DataAccess.DiskAnalyzer
{
    internal class DiskAnalyserRepository
    {
        private readonly DiskAnalyser _diskAnalyser;
        private FileFilterAnalyser _fileFilter;

        public DiskAnalyserRepository(DiskAnalyser diskAnalyser)
        {
            _diskAnalyser = diskAnalyser;
            _fileFilter = new FileFilterAnalyser();
        }

        private IDbConnection DbConnection
        {
            get { return _diskAnalyser.DbConnection; }
        }

        private static bool IsSafeSortProperty(string sortProperty)
        {
            // ORDER BY targets cannot be passed as query parameters, so the name is spliced into
            // the SQL text. Only letters, digits, underscores and dots pass, so "Name" or "f.Size"
            // is accepted while "Name DESC; --" is rejected.
            return sortProperty.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.');
        }

        public IList<AnalyserFile> GetFilesDetails(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection)
        {
            string query = DapperAnalyserRequests.AllFilesFolders;
            // A null, empty or rejected sort property leaves the query unsorted rather than
            // failing.
            if (!string.IsNullOrEmpty(sortProperty) && IsSafeSortProperty(sortProperty))
            {
                query += string.Format(" ORDER BY {0} {1}", sortProperty, sortDirection == ListSortDirection.Ascending
                                                                  ? "ASC"
                                                                  : "DESC");
            }
            // Each row's columns are split at FolderId: those before it fill the file and those
            // from it onward fill its directory, which the lambda attaches. Unbuffered, the rows
            // stream from the open reader until ToList below finishes.
            IEnumerable<AnalyserFile> ret = DbConnection.Query<AnalyserFile, AnalyserDirectory, AnalyserFile>(query,
                        (file, folder) =>
                            {
                                file.Directory = folder;
                                return file;
                            },
                        buffered: false,
                        splitOn: "FolderId"
                        );
            // Filtering happens in memory after the SQL sort, so the database returns every row
            // whatever the filters are.
            ret = _fileFilter.ApplyFilter(filters, ret);
            return ret.ToList();
        }
        public IList<AnalyserDirectory> GetFoldersDetails(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection)
        {
            string query = DapperAnalyserRequests.AllFolders;
            if (!string.IsNullOrEmpty(sortProperty) && IsSafeSortProperty(sortProperty))
            {
                query += string.Format(" ORDER BY {0} {1}", sortProperty, sortDirection == ListSortDirection.Ascending
                                                                  ? "ASC"
                                                                  : "DESC");
            }
            IEnumerable<AnalyserDirectory> ret = DbConnection.Query<AnalyserDirectory>(query);
            ret = _fileFilter.ApplyFilter(filters, ret);
            return ret.ToList();
        }

        public int GetFilesDetailsCount(FileFilter[] filters)
        {
            IEnumerable<AnalyserFile> ret = DbConnection.Query<AnalyserFile>(DapperAnalyserRequests.AllFiles);
            ret = _fileFilter.ApplyFilter(filters, ret);
            return ret.Count();
        }

        public int GetFoldersDetailsCount(FileFilter[] filters)
        {
            IEnumerable<AnalyserDirectory> ret = DbConnection.Query<AnalyserDirectory>(DapperAnalyserRequests.AllFolders);
            ret = _fileFilter.ApplyFilter(filters, ret);
            return ret.Count();
        }

        public int GetFoldersFilesCount()
        {
            // Keeps only the helper's predefined filters with criteria FilesCount, so the count
            // follows their rules.
            FileFilter[] filters = DiskAnalyserHelper.GetFileFilters().Where(f => f.Criteria == "FilesCount").ToArray();
            return GetFoldersDetailsCount(filters);
        }

        public IList<IAnalyserVirtualMachine> GetVirtualMachinesDetails(FileFilter filter)
        {
            switch (filter.Criteria)
            {
                // Each case lists the machines whose named flag is false, sorted by name; for
                // example, IsCBTEnabled returns the machines with IsCBTEnabled false.
                case "IsCBTEnabled":
                    return _diskAnalyser.AnalyserVirtualMachines.Where(vm => !vm.IsCBTEnabled).OrderBy(vm => vm.Name).ToList();
                case "IsToolsInstalled":
                    return _diskAnalyser.AnalyserVirtualMachines.Where(vm => !vm.IsToolsInstalled).OrderBy(vm => vm.Name).ToList();
            }
            // Any other criteria gives an empty list rather than an error.
            return new List<IAnalyserVirtualMachine>();
        }
    }
}
