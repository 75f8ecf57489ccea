/*
 * Migration 6 drops the fvers and Counters tables when present and sets user_version to 9.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
    [Migration(6)]
    public class SaveSetMigrationV6_01 : Migration
    {
        public override void Up()
        {
            DropUnusedTables();
            Execute.Sql(@"PRAGMA user_version = 9");
        }

        private void DropUnusedTables()
        {
            // Both drops are guarded, so a database that never had these tables still migrates.
            if (Schema.Table("fvers").Exists()) Delete.Table("fvers");
            if (Schema.Table("Counters").Exists()) Delete.Table("Counters");
        }

        public override void Down()
        {
        }
    }
}
