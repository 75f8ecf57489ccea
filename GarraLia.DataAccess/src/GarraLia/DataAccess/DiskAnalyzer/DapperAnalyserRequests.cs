/*
 * Static SQL text for the disk analyzer's File and Folder tables, run with Dapper-style @name
 * parameters. Each insert ends with a last_insert_rowid() query, so one execution both adds a row
 * and returns its new id.
 */
namespace GarraLia.DataAccess.DiskAnalyzer
{
    internal class DapperAnalyserRequests
    {
        public DapperAnalyserRequests()
        {
        }

        public static string GetLastRowId = "SELECT last_insert_rowid();";

        public static string AllFilesFolders =
            @"SELECT fi.*, fd.* FROM File fi INNER JOIN Folder fd ON fi.FolderId = fd.FolderId ";

        public static string AllFiles = "SELECT * FROM File";
        /// <summary>
        /// FileId is given as NULL so SQLite assigns the rowid itself, and the appended query then
        /// returns that id.
        /// </summary>
        public static string AddFile = string.Concat("INSERT INTO File(FileId,FolderId,FileName,Size,ModificationTime,IsAccessDenied,IsPathTooLong,IsSystem,IsHidden, IsReparsePoint) VALUES (NULL, @folderId, @fileName, @size, @modificationTime, @isAccessDenied, @isPathTooLong, @isSystem, @isHidden, @isReparsePoint); ",
            GetLastRowId);
        /// <summary>
        /// This has no WHERE clause, so it sets FileType to 'none' on every File row.
        /// </summary>
        public static string UpdateFileTypeNone = "UPDATE File set FileType ='none'";
        public static string UpdateFileType = "UPDATE File SET FileType = @filetype where FileName LIKE @extension";

        public static string AllFolders = "SELECT * FROM Folder";
        public static string AddFolder = string.Concat("INSERT INTO Folder (FolderId, Path, ModificationTime, IsAccessDenied, IsSystem, IsHidden, IsPathTooLong, IsReparsePoint, FilesCount) VALUES (NULL, @path, @modificationTime, @isAccessDenied, @isSystem, @isHidden, @isPathTooLong, @isReparsePoint, @filesCount); ",
            GetLastRowId);
    }
}
