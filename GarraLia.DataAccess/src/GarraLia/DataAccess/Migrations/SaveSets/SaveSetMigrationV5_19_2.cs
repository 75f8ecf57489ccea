/*
 * Migration 4 adds a FileStates lookup table unless one exists, then sets user_version to 6; Down
 * drops the table.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
    [Migration(4)]
    public class SaveSetMigrationV5_19_2 : Migration
    {
        public override void Up()
        {
            CreateFileStates();
            Execute.Sql(@"PRAGMA user_version = 6");
        }

        private void CreateFileStates()
        {
            if (Schema.Table("FileStates").Exists()) return;

            // Id is a primary key without Identity, so every row must supply its own Id value.
            Create.Table("FileStates")
                        .WithColumn("Id").AsInt64().PrimaryKey()
                        .WithColumn("Name").AsString().NotNullable()
                        .WithColumn("IsRestorable").AsBoolean().NotNullable();
        }

        public override void Down()
        {
            Delete.Table("FileStates");
        }
    }
}
