/*
 * Migration 7 creates the Disks, Volumes and DiskPacks tables and adds a nullable State column to
 * Folders, then sets the SQLite user_version to 10. Every step first checks whether its table or
 * column already exists, so objects that are already present are skipped instead of causing an
 * error. Down does nothing.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
    [Migration(7)]
    public class SaveSetMigrationV6_03 : Migration
    {
        public override void Up()
        {
            CreateBMRTable();
            AddFolderState();
            Execute.Sql("PRAGMA user_version = 10");
        }

        private void AddFolderState()
        {
            // Both checks are needed: without Folders there is nothing to alter, and a State
            // column that already exists would make the add fail.
            if (Schema.Table("Folders").Exists() && !Schema.Table("Folders").Column("State").Exists())
            {
                Create.Column("State").OnTable("Folders").AsInt32().Nullable();
            }
        }

        private void CreateBMRTable()
        {
            if (!Schema.Table("Disks").Exists())
            {
                // PhysicalName is the string primary key, so each physical disk name can appear
                // only once.
                Create.Table("Disks")
                    .WithColumn("PhysicalName").AsString().PrimaryKey()
                    .WithColumn("DiskPackId").AsInt64()
                    .WithColumn("PartitionStyle").AsInt64()
                    .WithColumn("FriendlyName").AsString()
                    .WithColumn("Size").AsInt64()
                    .WithColumn("Flags").AsInt64()
                    .WithColumn("Signature").AsString()
                    .WithColumn("IsDynamic").AsBoolean();
            }
            if (!Schema.Table("Volumes").Exists())
            {
                Create.Table("Volumes")
                    .WithColumn("VolumeName").AsString().PrimaryKey()
                    .WithColumn("DiskPackId").AsInt64()
                    .WithColumn("FileId").AsInt64()
                    .WithColumn("FriendlyName").AsString()
                    .WithColumn("Type").AsInt64()
                    .WithColumn("Size").AsInt64()
                    .WithColumn("Flags").AsInt64()
                    .WithColumn("FileSystemType").AsInt64()
                    .WithColumn("AllocationUnit").AsInt64()
                    .WithColumn("CompressionSupported").AsBoolean()
                    .WithColumn("Driveletter").AsString();
            }
            if (!Schema.Table("DiskPacks").Exists())
            {
                // DiskPackId in Disks and Volumes is a plain Int64 with no declared foreign key to
                // this Id.
                Create.Table("DiskPacks")
                       .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                       .WithColumn("Name").AsString();
            }
        }

        public override void Down()
        {
        }
    }
}
