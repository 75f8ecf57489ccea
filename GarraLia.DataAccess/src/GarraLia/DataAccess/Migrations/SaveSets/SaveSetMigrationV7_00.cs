/*
 * Adds three flags to FileStates, rebuilds Volumes, adds VolumeFiles, indexes GroupFiles when that
 * table exists and rebuilds BackupInfos, then sets the SQLite user_version to 19. Volumes and
 * BackupInfos are dropped before they are created, so any rows they held are lost.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
	[Migration(16)]
	public class SaveSetMigrationV7_00 : MigrationBase
	{
		public override void Up()
		{
			UpdateFileStates();
			UpdateVolumes();
			UpdateGroupFiles();
			UpdateBackupInfos();

			Execute.Sql($"PRAGMA user_version = 19");
		}

		private void UpdateGroupFiles()
		{
			// GroupFiles may be absent here, so the index is created only if the table exists.
			if (Schema.Table("GroupFiles").Exists())
			{
				Create.Index("GroupFilesIdx").OnTable("GroupFiles").OnColumn("FileId");
			}
		}

		private void UpdateFileStates()
		{
			// The flags are NotNullable with a default of false, so existing rows receive false
			// for each new flag.
			Alter.Table("FileStates")
				.AddColumn("IsWarning").AsBoolean().NotNullable().WithDefaultValue(false)
				.AddColumn("IsError").AsBoolean().NotNullable().WithDefaultValue(false)
				.AddColumn("IsRemoved").AsBoolean().NotNullable().WithDefaultValue(false);
		}

		private void UpdateVolumes()
		{
			if (Schema.Table("Volumes").Exists()) Delete.Table("Volumes");

			Create.Table("Volumes")
					.WithColumn("Id").AsInt64().Identity().PrimaryKey()
					.WithColumn("VolumeName").AsString(Collation).Indexed("volume_name_index").Unique()
					.WithColumn("DiskPackId").AsInt64()
					.WithColumn("FriendlyName").AsString()
					.WithColumn("Type").AsInt64()
					.WithColumn("Size").AsInt64()
					.WithColumn("Flags").AsInt64()
					.WithColumn("FileSystemType").AsInt64()
					.WithColumn("AllocationUnit").AsInt64()
					.WithColumn("CompressionSupported").AsBoolean()
					.WithColumn("Driveletter").AsString()
					.WithColumn("GptType").AsGuid().Nullable()
					.WithColumn("State").AsInt32().Nullable()
					.WithColumn("Processed").AsBoolean().Nullable();

			// Both columns are marked PrimaryKey, which forms a composite key of VolumeId and
			// FileId, and Indexed adds VolumeFilesIdx on FileId.
			Create.Table("VolumeFiles")
					.WithColumn("VolumeId").AsInt64().PrimaryKey()
					.WithColumn("FileId").AsInt64().PrimaryKey()
					.Indexed("VolumeFilesIdx");
		}

		private void UpdateBackupInfos()
		{
			if (Schema.Table("BackupInfos").Exists()) Delete.Table("BackupInfos");

			Create.Table("BackupInfos")
				.WithColumn("Id").AsBinary().PrimaryKey()
				.WithColumn("Parameters").AsString();
		}
	}
}
