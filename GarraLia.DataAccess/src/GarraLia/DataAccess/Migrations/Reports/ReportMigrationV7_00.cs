/*
 * Migration 3 for the reports database. It drops the reports and reportdetails tables if present,
 * creates a new Reports table, and sets SQLite's user_version header value to 5. Down is empty, so
 * this step cannot be rolled back and any existing report data is lost.
 */
using FluentMigrator;
using FluentMigrator.Builders.Create;

namespace GarraLia.DataAccess.Migrations.Reports
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this number, which is separate from
    /// the user_version written below.
    /// </summary>
    [Migration(3)]
    public class ReportMigrationV7_00 : Migration
    {
        public override void Up()
        {
            // Dropping comes first so the create below does not collide with a leftover table of
            // the same name.
            DropTables();
            CreateReportsTable();

            Execute.Sql("PRAGMA user_version= 5");
        }

        public override void Down()
        {
        }

        private void DropTables()
        {
            // The existence checks keep the delete from failing on a database that never had these
            // tables.
            if (Schema.Table("reports").Exists())
                Delete.Table("reports");

            if (Schema.Table("reportdetails").Exists())
                Delete.Table("reportdetails");
        }

        private void CreateReportsTable()
        {
            // Id is an auto-increment Int64 key, and begin and end times are stored as Int64
            // values. ReportOperationType is the only non-nullable column and defaults to 0, so
            // inserts that omit it still succeed.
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
