/*
 * Migration 13 deletes every folder whose FullName matches a lower-Id folder when case is ignored,
 * along with all folders beneath it and the files they hold. It then rebuilds Folders and Files
 * with Collation on their name columns and recreated indexes, and sets the SQLite user_version to
 * 16. Each rebuild renames the old table, creates the new one, copies the rows across and drops
 * the old copy. Folders is rebuilt before Files because the new Files.ParentId declares a foreign
 * key on Folders.Id.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
    [Migration(13)]
    public class SaveSetMigrationV6_21_1 : MigrationBase
    {
        public override void Up()
        {
            UpdateFolders();
            UpdateFiles();
            Execute.Sql("PRAGMA user_version = 16");
        }

        private void UpdateFolders()
        {
            // Files must go before their folders: once folders are deleted the hierarchy query can
            // no longer find their ids. The recursive query starts from every id but the lowest in
            // each group of folders whose FullName matches ignoring case, then walks down through
            // child folders by ParentId.
            Execute.Sql(@"DELETE FROM Files WHERE Files.ParentId IN (
                                        WITH FolderHierarchy AS
                                        (
                                          SELECT Id FROM Folders WHERE Id NOT IN (SELECT MIN(Id) FROM Folders GROUP BY UPPER(FullName))
                                          UNION ALL
                                          SELECT c.Id
                                          FROM Folders c
                                          INNER JOIN FolderHierarchy ch on c.ParentId = ch.Id
                                        )
                                        SELECT DISTINCT(Id) FROM FolderHierarchy)");
            // Example: Id 3 "C:\A" and Id 8 "c:\a" share UPPER(FullName). MIN is 3, so folder 8
            // and every folder under it are deleted and folder 3 stays. The files in those folders
            // were removed by the statement above.
            Execute.Sql(@"DELETE FROM Folders WHERE Folders.Id IN (
                                        WITH FolderHierarchy AS
                                        (
                                          SELECT Id FROM Folders WHERE Id NOT IN (SELECT MIN(Id) FROM Folders GROUP BY UPPER(FullName))
                                          UNION ALL
                                          SELECT c.Id
                                          FROM Folders c
                                          INNER JOIN FolderHierarchy ch on c.ParentId = ch.Id
                                        )
                                        SELECT DISTINCT(Id) FROM FolderHierarchy)");
            // SQLite index names are unique across the whole database, and a renamed table keeps
            // its indexes. They are dropped here so the new Folders table can create indexes with
            // the same names.
            if (Schema.Table("Folders").Index("idx_folder_parentId").Exists())
            {
                Delete.Index("idx_folder_parentId").OnTable("Folders");
            }
            if (Schema.Table("Folders").Index("idx_folder_name").Exists())
            {
                Delete.Index("idx_folder_name").OnTable("Folders");
            }
            Rename.Table("Folders").To("oldFolders");
            // The column order must match oldFolders, because the copy below uses SELECT * and
            // matches columns by position.
            Create.Table("Folders")
                .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                .WithColumn("ParentId").AsInt64().Nullable().Indexed("idx_folder_parentId")
                .WithColumn("FullName").AsString(Collation).NotNullable().WithDefaultValue("").Indexed("idx_folder_name")
                .WithColumn("State").AsInt32().Nullable();
            // Id values are copied unchanged, so ParentId links between folders and from files to
            // folders still resolve.
            Execute.Sql("INSERT INTO Folders SELECT * FROM oldFolders");
            Delete.Table("oldFolders");

        }

        private void UpdateFiles()
        {
            // The index names are freed here for the same reason as for Folders.
            if (Schema.Table("Files").Index("idx_file_parentId").Exists())
            {
                Delete.Index("idx_file_parentId").OnTable("Files");
            }
            if (Schema.Table("Files").Index("idx_file_name_parent").Exists())
            {
                Delete.Index("idx_file_name_parent").OnTable("Files");
            }
            Rename.Table("Files").To("oldFiles");
            Create.Table("Files")
                .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                .WithColumn("ParentId").AsInt64().ForeignKey("Folders", "Id").NotNullable().WithDefaultValue(0).Indexed("idx_file_parentId")
                .WithColumn("FileName").AsString(Collation).Nullable().Indexed("idx_file_name_parent")             
                .WithColumn("Size").AsInt64().Nullable()
                .WithColumn("BackupSize").AsInt64().Nullable()
                .WithColumn("State").AsInt32().Nullable()
                .WithColumn("ModificationDate").AsInt64().Nullable()
                .WithColumn("Hash").AsBinary().Nullable()
                .WithColumn("processed").AsBoolean().Nullable();
            // Naming the columns means any extra columns in oldFiles are left out of the copy.
            // SQLite matches identifiers without regard to case, so Processed refers to the column
            // created as processed.
            Execute.Sql(@"INSERT INTO Files SELECT Id, ParentId, FileName, Size, BackupSize, State, ModificationDate, Hash, Processed FROM oldFiles");
            Delete.Table("oldFiles");
        }
    }
}
