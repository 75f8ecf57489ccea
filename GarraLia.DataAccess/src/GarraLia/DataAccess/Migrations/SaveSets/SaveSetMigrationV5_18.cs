/*
 * Migration 1 builds the first save-set schema: it creates Folders, then Files, drops leftover
 * tables from an older layout and sets the SQLite user_version to 3. Each create step returns
 * early when its table exists, so a database that already has that table keeps its columns
 * unchanged. Each table is created with only an Id column, and every other column is added by its
 * own Create.Column.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
    [Migration(1)]
    public class SaveSetMigrationV5_18 : Migration
    {
        #region Public Methods

        public override void Up()
        {
            // Folders goes first because Files.ParentId names Folders.Id as its foreign key.
            CreateFoldersTable();
            CreateFilesTable();
            DropUnusedTables();
            Execute.Sql("PRAGMA user_version= 3");

        }

        public override void Down()
        {
        }

        #endregion

        #region Private Methods

        private void CreateFilesTable()
        {
            if (Schema.Table("Files").Exists()) return;

            Create.Table("Files")
                      .WithColumn("Id").AsInt64().PrimaryKey().Identity();
            // ParentId defaults to 0 and is indexed as idx_file_parentId for lookups of a folder's
            // files.
            Create.Column("ParentId").OnTable("Files").AsInt64().ForeignKey("Folders","Id").Indexed("idx_file_parentId").NotNullable().WithDefaultValue(0);
            // Path to the file
            Create.Column("FileName").OnTable("Files").AsString().Indexed("idx_file_name_parent").Nullable();
            // Size of the file
            Create.Column("Size").OnTable("Files").AsInt64().Nullable();
            // Backup size of the file
            Create.Column("BackupSize").OnTable("Files").AsInt64().Nullable();

            // State is enumeration
            Create.Column("State").OnTable("Files").AsInt32().Nullable();

            // Modification date from file system attributes
            Create.Column("ModificationDate").OnTable("Files").AsInt64().Nullable();

            // Hash of the file
            Create.Column("Hash").OnTable("Files").AsBinary().Nullable();
            //Processed
            Create.Column("processed").OnTable("Files").AsBoolean().Nullable();
        }

        private void CreateFoldersTable()
        {
            if (Schema.Table("Folders").Exists()) return;

            Create.Table("Folders")
                  .WithColumn("Id").AsInt64().PrimaryKey().Identity();
            Create.Column("ParentId").OnTable("Folders").AsInt64().Nullable();
            // Unique here yields a separate idx_folder_name unique index, because Migrator's
            // generator strips the UNIQUE keyword from the added column, which SQLite's ALTER
            // TABLE would reject.
            Create.Column("FullName").OnTable("Folders").AsString().Unique("idx_folder_name").NotNullable().WithDefaultValue("");

        }

        private void DropUnusedTables()
        {
            // Each drop is guarded by an existence check, so a database lacking any of these
            // tables still migrates.
            if (Schema.Table("Trans").Exists()) Delete.Table("Trans");
            if (Schema.Table("Hibernate_unique_keys").Exists()) Delete.Table("Hibernate_unique_keys");
            if (Schema.Table("Preferences").Exists()) Delete.Table("Preferences");
            if (Schema.Table("SaveSetInfo").Exists()) Delete.Table("SaveSetInfo");
            if (Schema.Table("Task_params").Exists()) Delete.Table("Task_params");
            if (Schema.Table("Tasks").Exists()) Delete.Table("Tasks");
            if (Schema.Table("Selection_filters").Exists()) Delete.Table("Selection_filters");
            if (Schema.Table("Selection_items").Exists()) Delete.Table("Selection_items");
        }

        #endregion
    }
}
