/*
 * Migration 12 adds a nullable Processed boolean column to Groups when that table exists, then
 * sets the SQLite user_version to 15.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
    [Migration(12)]
    public class SaveSetMigrationV6_21: MigrationBase
    {
        public override void Up()
        {
            UpdateGroupTable();
            Execute.Sql("PRAGMA user_version = 15");
        }

        private void UpdateGroupTable()
        {
            if (Schema.Table("Groups").Exists())
            {
                Alter.Table("Groups").AddColumn("Processed").AsBoolean().Nullable();
            }
        }
    }
}
