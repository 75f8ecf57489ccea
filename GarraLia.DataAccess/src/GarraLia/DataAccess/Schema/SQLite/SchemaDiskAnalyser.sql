-- Schema of the disk analyser's working database (DbConnectionFactory.CreateDatabase("SchemaDiskAnalyser.sql")).
-- Columns follow DapperAnalyserRequests and AnalyserDirectory/AnalyserFile; FolderId is Folder's first
-- column because file/folder rows are split on it.
CREATE TABLE Folder (
    FolderId INTEGER PRIMARY KEY,
    Path TEXT,
    ModificationTime DATETIME,
    IsAccessDenied BOOLEAN NOT NULL DEFAULT 0,
    IsSystem BOOLEAN NOT NULL DEFAULT 0,
    IsHidden BOOLEAN NOT NULL DEFAULT 0,
    IsPathTooLong BOOLEAN NOT NULL DEFAULT 0,
    IsReparsePoint BOOLEAN NOT NULL DEFAULT 0,
    FilesCount INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE File (
    FileId INTEGER PRIMARY KEY,
    FolderId INTEGER NOT NULL,
    FileName TEXT,
    Size INTEGER NOT NULL DEFAULT 0,
    ModificationTime DATETIME,
    IsAccessDenied BOOLEAN NOT NULL DEFAULT 0,
    IsPathTooLong BOOLEAN NOT NULL DEFAULT 0,
    IsSystem BOOLEAN NOT NULL DEFAULT 0,
    IsHidden BOOLEAN NOT NULL DEFAULT 0,
    IsReparsePoint BOOLEAN NOT NULL DEFAULT 0,
    FileType TEXT
);
