/*
 * Adds nullable date, attribute and hash columns to Files and Folders, so existing rows hold null
 * in them, then sets the SQLite user_version to 20.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
	[Migration(17)]
	public class SaveSetMigrationV7_01 : MigrationBase
	{
		public override void Up()
		{
			UpdateFiles();
			UpdateFolders();

			Execute.Sql($"PRAGMA user_version = 20");
		}

		private void UpdateFiles()
		{
			Alter.Table("Files").AddColumn("BackupDate").AsInt64().Nullable()
										.AddColumn("FileAttributes").AsInt64().Nullable();
		}

		private void UpdateFolders()
		{
			// Unlike Files, Folders also gains ModificationDate and a binary Hash.
			Alter.Table("Folders").AddColumn("BackupDate").AsInt64().Nullable()
										.AddColumn("ModificationDate").AsInt64().Nullable()
										.AddColumn("Hash").AsBinary().Nullable()
										.AddColumn("FolderAttributes").AsInt64().Nullable();
		}
	}
}
