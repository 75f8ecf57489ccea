using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
    /// <summary>
    /// Only raises user_version to 5; no schema change.
    /// </summary>
    [Migration(3)]
    public class SaveSetMigrationV5_19_1 : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"PRAGMA user_version = 5");
        }

        public override void Down()
        {
        }
    }
}
