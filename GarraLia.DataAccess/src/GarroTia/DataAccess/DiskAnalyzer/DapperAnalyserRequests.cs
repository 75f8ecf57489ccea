/*
 * SQL text for a SQLite store of scanned files and folders, run through Dapper with named
 * parameters filled from the caller's values. Each insert ends with last_insert_rowid(), so one
 * call both adds a row and returns its new key, and the join pairs each file with its folder by
 * FolderId.
 */
using System.IO;
using Dapper;
using System.Data.SQLite;

namespace GarroTia.DataAccess.DiskAnalyzer
{
    class DapperAnalyserRequests
    {
        public DapperAnalyserRequests()
        {
        
        }

        /// <summary>
        /// Gives the key only when run on the same connection right after the insert it follows.
        /// </summary>
        public static string GetLastRowId = "SELECT last_insert_rowid();";

        public static string AllFilesFolders = @"SELECT fi.*, fd.* FROM File fi INNER JOIN Folder fd ON fi.FolderId = fd.FolderId ";

        public static string AllFiles = @"SELECT * FROM File";

        /// <summary>
        /// A NULL FileId lets SQLite pick the row key.
        /// </summary>
        public static string AddFile = @"INSERT INTO File(FileId,FolderId,FileName,Size,ModificationTime,IsAccessDenied,IsPathTooLong,IsSystem,IsHidden) VALUES (NULL, @folderId, @fileName, @size, @modificationTime, @isAccessDenied, @isPathTooLong, @isSystem, @isHidden); " + GetLastRowId;

        /// <summary>
        /// Having no WHERE clause, it overwrites FileType on every row.
        /// </summary>
        public static string UpdateFileTypeNone = @"UPDATE File set FileType ='none'";

        public static string UpdateFileType = @"UPDATE File SET FileType = @filetype where FileName LIKE @extension";

        public static string AllFolders = @"SELECT * FROM Folder";

        public static string AddFolder = @"INSERT INTO Folder (FolderId, Path, ModificationTime, IsAccessDenied, IsSystem, IsHidden, IsPathTooLong, FilesCount) VALUES (NULL, @path, @modificationTime, @isAccessDenied, @isSystem, @isHidden, @isPathTooLong, @filesCount); " + GetLastRowId;
    }
}
