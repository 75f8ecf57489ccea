/*
 * Migration 11 adds a nullable ComponentFullPath string column to Groups and creates a BackupInfos
 * table, setting the SQLite user_version to 14 between the two steps.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
    [Migration(11)]
    public class SaveSetMigrationV6_08 : Migration
    {
        public override void Up()
        {
            AddFolderState();
            Execute.Sql("PRAGMA user_version = 14");
            CreateBackupInfosTable();
        }

        /// <summary>
        /// This method alters Groups, not Folders, despite its name.
        /// </summary>
        private void AddFolderState()
        {
            if (Schema.Table("Groups").Exists() && !Schema.Table("Groups").Column("ComponentFullPath").Exists())
            {
                Create.Column("ComponentFullPath").OnTable("Groups").AsString().Nullable();
            }            
        }

        private void CreateBackupInfosTable()
        {
            if (!Schema.Table("BackupInfos").Exists())
            {
                // Id has no Identity, so each row's Id must be supplied on insert.
                Create.Table("BackupInfos")
                    .WithColumn("Id").AsInt64().PrimaryKey()
                    .WithColumn("VssDoc").AsString();
            }
        }

        public override void Down()
        {
        }
    }
}
