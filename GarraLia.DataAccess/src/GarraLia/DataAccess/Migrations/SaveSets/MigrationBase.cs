/*
 * A FluentMigrator migration whose Up and Down do nothing; subclasses may call DropTables, which
 * issues DROP TABLE IF EXISTS for each name in OldTables, so a table that is already gone causes
 * no error.
 */
using FluentMigrator;

namespace GarraLia.DataAccess.Migrations.SaveSets
{
    public class MigrationBase : Migration
    {
        private static readonly string[] OldTables = new[]
        {
            "Trans",
            "fvers",
            "Hibernate_unique_keys",
            "Hibernate_unique_key",
            "Preferences",
            "SaveSetInfo",
            "Task_params",
            "Tasks",
            "Selection_filters",
            "Selection_items",
            "reports",
            "Counters",
        };

        protected static readonly string Collation = "NOCASE";

        public override void Up()
        {
        }

        public override void Down()
        {
        }

        /// <summary>
        /// Virtual so a subclass can change which tables go; each name becomes its own DROP
        /// statement.
        /// </summary>
        protected virtual void DropTables()
        {
            foreach (var tableName in OldTables)
            {
                var sql = $"DROP TABLE IF EXISTS {tableName}";
                Execute.Sql(sql);
            }
        }
    }
}
