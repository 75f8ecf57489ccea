/*
 * Migration 5 drops leftover tables, including reports, which migration 1 leaves in place, and
 * sets user_version to 7.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
    [Migration(5)]
    public class SaveSetMigrationV6_00 : Migration
    {
        public override void Up()
        {
            DropUnusedTables();
            // Comes after the drops in the same Up, so the version moves to 7 together with them.
            Execute.Sql(@"PRAGMA user_version = 7");
        }

        /// <summary>
        /// Most names repeat migration 1's list; the existence checks turn each repeat into a no-op
        /// when that table is already gone.
        /// </summary>
        private void DropUnusedTables()
        {
            if (Schema.Table("reports").Exists()) Delete.Table("reports");
            if (Schema.Table("Trans").Exists()) Delete.Table("Trans");
            if (Schema.Table("Preferences").Exists()) Delete.Table("Preferences");
            if (Schema.Table("SaveSetInfo").Exists()) Delete.Table("SaveSetInfo");
            if (Schema.Table("Task_params").Exists()) Delete.Table("Task_params");
            if (Schema.Table("Tasks").Exists()) Delete.Table("Tasks");
            if (Schema.Table("Selection_filters").Exists()) Delete.Table("Selection_filters");
            if (Schema.Table("Selection_items").Exists()) Delete.Table("Selection_items");
            if (Schema.Table("Hibernate_unique_keys").Exists()) Delete.Table("Hibernate_unique_keys");
        }

        public override void Down()
        {
        }
    }
}
