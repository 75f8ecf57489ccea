/*
 * Brings the reportdetails table to one schema whether or not the table already exists. An
 * existing table gets only the columns and report_id index it lacks. A missing table is created
 * whole with the same columns and index. Every step checks first, so running Up again changes
 * nothing.
 */
using System;
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.Reports
{
  /// <summary>
  /// FluentMigrator orders migrations by this version number and records it once Up has run.
  /// </summary>
  [Migration(1)]
  public class ReportMigrationV5_18 : Migration
  {
    public override void Up()
    {
      if (Schema.Table("reportdetails").Exists())
      {
        // Each column is checked on its own, so a table that already has some of these columns
        // gets only the missing ones.
        if (!Schema.Table("reportdetails").Column("deletion_raison").Exists())
        {
          Alter.Table("reportdetails").AddColumn("deletion_raison").AsInt32();
        }

        if (!Schema.Table("reportdetails").Column("item_id").Exists())
        {
          Alter.Table("reportdetails").AddColumn("item_id").AsInt64();
        }

        if (!Schema.Table("reportdetails").Column("file_retention").Exists())
        {
          Alter.Table("reportdetails").AddColumn("file_retention").AsInt32();
        }
        // The index name matches the one the create path gives report_id, so both paths end with
        // the same index.
        if (!Schema.Table("reportdetails").Index("idx_report_detail").Exists())
        {
          Create.Index("idx_report_detail").OnTable("reportdetails")
              .OnColumn("report_id");
        }
      }
      else
      {
        // Most non-nullable columns get defaults, such as 0 or an empty string, so inserts may
        // leave them out; detail_id is filled by the identity.
        Create
            .Table("reportdetails")
            .WithColumn("detail_id")
            .AsInt64()
            .PrimaryKey()
            .Identity()
            .WithColumn("report_id")
            .AsInt64()
            .Indexed("idx_report_detail")
            .Nullable()
            .WithColumn("item_id")
            .AsInt64()
            .NotNullable()
            .WithDefaultValue(0)
            .WithColumn("detail_path")
            .AsString()
            .NotNullable()
            .WithDefaultValue("")
            .WithColumn("detail_time")
            .AsInt64()
            .NotNullable()
            .WithDefaultValue(0)
            .WithColumn("detail_size")
            .AsInt64()
            .NotNullable()
            .WithDefaultValue(0)
            .WithColumn("detail_state")
            .AsInt32()
            .NotNullable()
            .WithDefaultValue(0)
            .WithColumn("detail_memo")
            .AsString()
            .Nullable()
            .WithColumn("deletion_raison")
            .AsInt32()
            .Nullable()
            .WithColumn("file_retention")
            .AsInt64()
            .Nullable();
      }
    }

    /// <summary>
    /// Down makes no schema changes, so a rollback leaves the table, its columns and its index in
    /// place.
    /// </summary>
    public override void Down()
    {

    }
  }
}
