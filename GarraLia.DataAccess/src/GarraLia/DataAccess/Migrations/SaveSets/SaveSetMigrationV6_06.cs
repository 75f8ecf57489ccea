/*
 * Migration 9 adds a nullable Guid column, GptType, to Volumes when that table exists, then sets
 * the SQLite user_version to 12.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
    [Migration(9)]
    public class SaveSetMigrationV6_06 : Migration
    {
        public override void Up()
        {
            UpdateVolumes();
            Execute.Sql("PRAGMA user_version = 12");
        }

        private void UpdateVolumes()
        {
            if (Schema.Table("Volumes").Exists())
            {
                Alter.Table("Volumes").AddColumn("GptType").AsGuid().Nullable();
            }
        }

        public override void Down()
        {
        }
    }
}
