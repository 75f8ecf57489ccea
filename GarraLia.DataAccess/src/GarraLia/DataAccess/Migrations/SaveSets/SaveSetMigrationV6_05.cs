/*
 * Migration 8 adds an ascending index named idx_folder_parentId on Folders.ParentId when Folders
 * exists, then sets the SQLite user_version to 11.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
    [Migration(8)]
    public class SaveSetMigrationV6_05 : Migration
    {
        public override void Up()
        {
            AddFolderIndex();
            Execute.Sql("PRAGMA user_version = 11");
        }

        private void AddFolderIndex()
        {
            if (Schema.Table("Folders").Exists())
            {
                Create.Index("idx_folder_parentId").OnTable("Folders").OnColumn("ParentId").Ascending();
            }
        }

        public override void Down()
        {
        }
    }
}
