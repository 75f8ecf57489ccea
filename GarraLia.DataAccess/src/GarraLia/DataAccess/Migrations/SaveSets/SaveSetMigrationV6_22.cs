/*
 * Adds an integer BackupAttribute column to Files, where existing rows get 0, then sets the SQLite
 * user_version to 18.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
	[Migration(15)]
	public class SaveSetMigrationV6_22 : MigrationBase
	{
		public override void Up()
		{
			UpdateFiles();
			Execute.Sql($"PRAGMA user_version = 18");
		}

		private void UpdateFiles()
		{
			Create.Column("BackupAttribute").OnTable("Files").AsInt32().WithDefaultValue(0);
		}
	}
}
