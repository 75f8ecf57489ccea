/*
 * Reads the files and folders recorded by a disk analysis through the analyser's database
 * connection. Each query can be sorted in SQL when the requested sort column passes a name check,
 * and the results are then narrowed in memory by a filter analyser. The count methods run the same
 * kind of query, apply the filter and count the rows that remain. Virtual machine lists come from
 * the analyser's in-memory collection instead of the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using GarraLia.RemotingSharedLib.Business.DataAccess;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using System.ComponentModel;
using Dapper;

namespace GarraLia.DataAccess.DiskAnalyzer
{
    class DiskAnalyserRepository
    {
        #region Private members
        private readonly DiskAnalyser _diskAnalyser;
        private FileFilterAnalyser _fileFilter;
        /// <summary>
        /// Allows only identifiers with optional dotted parts, so "Directory.Name" matches but
        /// "Size DESC" is rejected because of the space; this is what lets the column be spliced
        /// into SQL text.
        /// </summary>
        private static readonly Regex SafeSortProperty = new Regex(@"^[A-Za-z_][A-Za-z0-9_\.]*$");
        #endregion
        #region Public Methods
        public DiskAnalyserRepository(DiskAnalyser diskAnalyser)
        {
            _diskAnalyser = diskAnalyser;
            _fileFilter = new FileFilterAnalyser();
        }

        public IList<AnalyserFile> GetFilesDetails(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection)
        {
            var query = DapperAnalyserRequests.AllFilesFolders;
            // A sort property that fails the pattern is dropped without error, and rows come back
            // in the query's own order.
            if (!string.IsNullOrEmpty(sortProperty) && SafeSortProperty.IsMatch(sortProperty))
            {
                query += string.Format(" ORDER BY {0} {1}", sortProperty, (sortDirection == ListSortDirection.Ascending ? "ASC" : "DESC"));
            }
            // Unbuffered, so rows are streamed and only read when ToList runs after filtering.
            // Each row is split at the FolderId column: columns before it fill the file, and the
            // rest fill the folder attached to it.
            IEnumerable<AnalyserFile> result = DbConnection.Query<AnalyserFile, AnalyserDirectory, AnalyserFile>(query,
                 (file, folder) => { file.Directory = folder; return file; }, buffered: false, splitOn: "FolderId");
            result = _fileFilter.ApplyFilter(filters, result);
            return result.ToList();
        }
        public IList<AnalyserDirectory> GetFoldersDetails(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection)
        {
            var query = DapperAnalyserRequests.AllFolders;
            if (!string.IsNullOrEmpty(sortProperty) && SafeSortProperty.IsMatch(sortProperty))
            {
                query += string.Format(" ORDER BY {0} {1}", sortProperty, (sortDirection == ListSortDirection.Ascending ? "ASC" : "DESC"));
            }
            IEnumerable<AnalyserDirectory> result = DbConnection.Query<AnalyserDirectory>(query);
            result = _fileFilter.ApplyFilter(filters, result);
            return result.ToList();
        }
        public int GetFilesDetailsCount(FileFilter[] filters)
        {
            // Runs the AllFiles query with no ordering, since order does not change the count; the
            // rows are filtered in memory before counting.
            IEnumerable<AnalyserFile> result = DbConnection.Query<AnalyserFile>(DapperAnalyserRequests.AllFiles);
            return _fileFilter.ApplyFilter(filters, result).Count();
        }

        public int GetFoldersDetailsCount(FileFilter[] filters)
        {
            IEnumerable<AnalyserDirectory> result = DbConnection.Query<AnalyserDirectory>(DapperAnalyserRequests.AllFolders);
            result = _fileFilter.ApplyFilter(filters, result);
            return result.Count();
        }
        public int GetFoldersFilesCount()
        {
            // Keeps only the predefined helper filters whose criteria is "FilesCount" and counts
            // the folders that match them.
            var folderFilter = DiskAnalyserHelper.GetFileFilters().Where(f => f.Criteria == "FilesCount").ToArray();
            return GetFoldersDetailsCount(folderFilter);
        }

        public IList<IAnalyserVirtualMachine> GetVirtualMachinesDetails(FileFilter filter)
        {
            // Each case returns the machines that lack the feature, ordered by name; for example,
            // "IsCBTEnabled" returns machines with CBT off. Any other criteria gives an empty
            // list.
            switch (filter.Criteria)
            {
                case "IsCBTEnabled":
                    return _diskAnalyser.AnalyserVirtualMachines.Where(vm => !vm.IsCBTEnabled).OrderBy(vm => vm.Name).ToList();
                case "IsToolsInstalled":
                    return _diskAnalyser.AnalyserVirtualMachines.Where(vm => !vm.IsToolsInstalled).OrderBy(vm => vm.Name).ToList();
            }
            return new List<IAnalyserVirtualMachine>();
        }
        #endregion
        #region Private Properties
        /// <summary>
        /// Read from the analyser on every access, so each query uses whatever connection the
        /// analyser holds at that moment.
        /// </summary>
        private IDbConnection DbConnection
        {
            get
            {
                return _diskAnalyser.DbConnection;
            }
        }
        #endregion
    }
}
