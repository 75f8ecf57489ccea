/*
 * Migration 4 adds nullable FoldersWarningCount and FoldersErrorCount columns to Reports and sets
 * user_version to 6; Down is empty.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.Reports
{
    [Migration(4)]
    public class ReportMigrationV7_01 : Migration
    {
        public override void Up()
        {
            UpdateReports();
            Execute.Sql("PRAGMA user_version= 6");
        }

        public override void Down()
        {
        }

        private void UpdateReports()
        {
            // Both columns are nullable, so rows already in Reports read NULL for them.
            Alter.Table("Reports")
                .AddColumn("FoldersWarningCount").AsInt64().Nullable()
                .AddColumn("FoldersErrorCount").AsInt64().Nullable();
        }
    }
}
