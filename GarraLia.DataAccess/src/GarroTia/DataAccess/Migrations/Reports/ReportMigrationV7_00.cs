/*
 * Schema migration 3, run by FluentMigrator, that rebuilds the reports storage. It drops the
 * reports and reportdetails tables when present, then creates a new Reports table with an identity
 * key and nullable columns for result, backup method, times, counts of processed, warning, error
 * and removed files, groups and volumes, bytes moved and schedule data. It then writes 5 into the
 * SQLite user_version header field.
 */
using GarroTia.DataAccess.Migrations.ProductStorage;
using FluentMigrator;

namespace GarroTia.DataAccess.Migrations.Reports
{
    [Migration(3)]
    public class ReportMigrationV7_00 : Migration
    {
        public override void Up()
        {
            // Dropping comes first because SQLite table names ignore case, so creating Reports
            // while reports still exists would fail.
            DropTables();
            CreateReportsTable();
            // Sets the integer kept in the database header, which does not follow the migration
            // number 3.
            Execute.Sql("PRAGMA user_version= 5");
        }

        public override void Down()
        {
        }

        private void DropTables()
        {
            if (Schema.Table("reports").Exists())
            {
                Delete.Table("reports");
            }

            if (Schema.Table("reportdetails").Exists())
            {
                // This table is dropped here but not recreated by this migration.
                Delete.Table("reportdetails");
            }
        }
        private void CreateReportsTable()
        {
                // ReportOperationType is the only required data column and starts at 0, while
                // BeginTime and EndTime are kept as 64-bit integers.
                Create.Table("Reports")
                .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                .WithColumn("Result").AsInt64().Nullable()
                .WithColumn("BackupMethod").AsInt32().Nullable()
                .WithColumn("UUID").AsString().Nullable()
                .WithColumn("BeginTime").AsInt64().Nullable()
                .WithColumn("EndTime").AsInt64().Nullable()
                .WithColumn("ReportOperationType").AsInt32().NotNullable().WithDefaultValue(0)
                .WithColumn("AppVersion").AsString().Nullable()
                .WithColumn("FilesProcessedCount").AsInt64().Nullable()
                .WithColumn("FilesWarningCount").AsInt64().Nullable()
                .WithColumn("FilesErrorCount").AsInt64().Nullable()
                .WithColumn("FilesRemovedCount").AsInt64().Nullable()
                .WithColumn("GroupsProcessedCount").AsInt64().Nullable()
                .WithColumn("GroupsWarningCount").AsInt64().Nullable()
                .WithColumn("GroupsErrorCount").AsInt64().Nullable()
                .WithColumn("GroupsRemovedCount").AsInt64().Nullable()
                .WithColumn("VolumesProcessedCount").AsInt64().Nullable()
                .WithColumn("VolumesWarningCount").AsInt64().Nullable()
                .WithColumn("VolumesErrorCount").AsInt64().Nullable()
                .WithColumn("VolumesRemovedCount").AsInt64().Nullable()
                .WithColumn("BytesTransferred").AsInt64().Nullable()
                .WithColumn("ScheduleUuid").AsString().Nullable()
                .WithColumn("ScheduleCron").AsString().Nullable()
                .WithColumn("ScheduleFrequency").AsInt64().Nullable();
        }
    }
}
