using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
    [Migration(10)]
    public class SaveSetMigrationV6_07 : MigrationBase
    {
        public override void Up()
        {            
            // Drops run first so the create steps below always build a fresh Groups table;
            // GroupFiles is created only when missing.
            DropTables();
            CreateGroups();
            CreateGroupFiles();            
            Execute.Sql("PRAGMA user_version = 13");
        }

        protected override void DropTables()
        {
            // The base drops run before Groups is removed; any rows in Groups are lost.
            base.DropTables();
            Execute.Sql("DROP TABLE IF EXISTS Groups");
        }

        private void CreateGroupFiles()
        {
            if (!Schema.Table("GroupFiles").Exists())
            {
                // Both columns are marked as primary key, giving one composite key, so a file
                // appears once per group.
                Create.Table("GroupFiles")
                        .WithColumn("GroupId").AsInt64().PrimaryKey()
                        .WithColumn("FileId").AsInt64().PrimaryKey();
            }
        }

        private void CreateGroups()
        {
            // Not guarded by Exists: that check runs now, before the queued drop above, and would
            // skip the create for a Groups table the drop then removes.
            Create.Table("Groups")
                    .WithColumn("Id").AsInt64().PrimaryKey().Identity()
                    .WithColumn("ParentId").AsInt64().Nullable()
                    .WithColumn("VirtualPath").AsString()
                    .WithColumn("Name").AsString()
                    .WithColumn("State").AsInt32();
        }
        public override void Down()
        {
        }
    }
}
