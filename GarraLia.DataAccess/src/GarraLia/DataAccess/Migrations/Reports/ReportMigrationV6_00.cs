using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.Reports
{
    /// <summary>
    /// FluentMigrator orders migrations by this number, not by the class name or file name; it must
    /// stay unique among the migrations run against the reports database.
    /// </summary>
    [Migration(2)]
    public class ReportMigrationV6_00 : Migration
    {
        /// <summary>
        /// Creates the table first and only then records the schema version, so a failure while
        /// creating the table stops Up before user_version is written.
        /// </summary>
        public override void Up()
        {
            CreateReportsTable();

            // Sets SQLite's own user_version header field, separate from the version row
            // FluentMigrator records for this migration. It runs even when the table already
            // existed, so the value is written on every run of Up.
            Execute.Sql("PRAGMA user_version= 4");
        }

        /// <summary>
        /// Rolling back removes nothing: the reports table and its data stay in place.
        /// </summary>
        public override void Down()
        {
        }

        /// <summary>
        /// Only Report_id is an auto-incrementing 64-bit key. The counters and times may be NULL,
        /// while the operation type, creation date and report state default to 0 when an insert
        /// omits them.
        /// </summary>
        private void CreateReportsTable()
        {
            // Makes Up a no-op for the schema when the table is already present, so a database
            // that already holds the table is left untouched and keeps whatever columns it has,
            // even if they differ from the definition below.
            if (Schema.Table("reports").Exists())
                return;

            Create.Table("reports")
                .WithColumn("Report_id").AsInt64().PrimaryKey().Identity()

                .WithColumn("Report_opertype").AsInt32().NotNullable().WithDefaultValue(0)

                // timepstamp at current time when this is written, we don't want to store .net datetime, as we won't be able to easily convert it to a database query "between x and y"
                .WithColumn("Report_creationdate").AsInt64().NotNullable().WithDefaultValue(0)

                // either 0 for success or latest exit codef from agent (eg exit_code_not_found, exit_code_success, exit_code_destination_full, exit_code_cloud_password...............
                .WithColumn("Report_result").AsInt64().Nullable()

                // this is to mark empty report 
                .WithColumn("Report_report_state").AsInt64().NotNullable().WithDefaultValue(0)

                // 0 for nothing, 1 for differential
                .WithColumn("Report_backup_method").AsInt32().Nullable()

                // guid
                .WithColumn("Report_guid").AsString().Nullable()

                // timepstamp at current time when this is written, we don't want to store .net datetime, as we won't be able to easily convert it to a database query "between x and y"
                .WithColumn("Report_time_begin").AsInt64().Nullable()

                // timepstamp at current time when this is written, we don't want to store .net datetime, as we won't be able to easily convert it to a database query "between x and y"
                .WithColumn("Report_time_end").AsInt64().Nullable()
                .WithColumn("Report_files_scanned").AsInt64().Nullable()
                .WithColumn("Report_files_to_transfer").AsInt64().Nullable()
                .WithColumn("Report_files_transferred").AsInt64().Nullable()
                // number of bytes transferred between begving & end
                .WithColumn("Report_bytes_to_transfer").AsInt64().Nullable()
                .WithColumn("Report_bytes_transferred").AsInt64().Nullable()
                .WithColumn("Report_bytes_compressed").AsInt64().Nullable()
                .WithColumn("Report_files_to_remove").AsInt64().Nullable()
                .WithColumn("Report_files_removed").AsInt64().Nullable()
                .WithColumn("Report_not_found").AsInt64().Nullable()
                .WithColumn("Files_bad_check_sum").AsInt64().Nullable()
                .WithColumn("Files_server_error").AsInt64().Nullable()
                .WithColumn("Files_access_denied").AsInt64().Nullable()
                .WithColumn("Files_invalid_uploaded_file_size").AsInt64().Nullable()
                .WithColumn("Files_available_free_space").AsInt64().Nullable()
                .WithColumn("Files_too_much_open_connection").AsInt64().Nullable()
                .WithColumn("Files_network_share_unavailable").AsInt64().Nullable()
                .WithColumn("Files_path_too_long").AsInt64().Nullable()
                .WithColumn("Files_stock_size_too_small").AsInt64().Nullable()
                .WithColumn("Files_backup_unknown_error").AsInt64().Nullable()
                .WithColumn("Files_communication_lost").AsInt64().Nullable()
                .WithColumn("Files_manual_stop").AsInt64().Nullable()
                .WithColumn("Report_files_in_use").AsInt64().Nullable()
                .WithColumn("Files_invalid_path_chars").AsInt64().Nullable()

                // this is a report sent to the server to notify about a download
                .WithColumn("Report_download_state").AsInt32().WithDefaultValue(0)
                // this is a report sent to the server to notify about an upload
                .WithColumn("Report_upload_state").AsInt32().WithDefaultValue(0)
                // number of lines next to the report (referring to the details table
                .WithColumn("Report_details_count").AsInt32().WithDefaultValue(0)
                // version of the parent app when this report was made, this is to know if it's compatible to be uploaded by a newer version of the app.
                .WithColumn("App_version").AsString().Nullable()

                // this is a report marked as empty, so it won't uploaded/downloaded. It's not replacing report_state, as a report could be marked as both
                .WithColumn("Isemptyreport").AsBoolean().WithDefaultValue(false)

                .WithColumn("files_invalid_file").AsInt64().Nullable()
                .WithColumn("files_directory_not_found").AsInt64().Nullable();
        }

    }
}
