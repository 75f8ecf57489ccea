/*
 * Creates a Parameters table of string key-value pairs keyed on Key, so each key holds one value,
 * then sets user_version to 21.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
	[Migration(18)]
	public class SaveSetMigrationV7_03 : MigrationBase
	{
		public override void Up()
		{
			CreateParameters();

			Execute.Sql($"PRAGMA user_version = 21");
		}
		
		private void CreateParameters()
		{
			Create.Table("Parameters")
					.WithColumn("Key").AsString().PrimaryKey()
					.WithColumn("Value").AsString();
		}
	}
}
