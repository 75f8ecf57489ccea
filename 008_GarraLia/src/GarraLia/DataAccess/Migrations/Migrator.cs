using System.Reflection;
using FluentMigrator;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Announcers;
using FluentMigrator.Runner.Initialization;
using FluentMigrator.Runner.Processors;

namespace GarraLia.DataAccess.Migrations
{
    /// <summary>
    /// Runs FluentMigrator migrations found in this assembly under the given namespace against the
    /// SQLite file.
    /// </summary>
    public class Migrator
    {
        private readonly string _connectionString;
        private readonly string _nameSpace;
        public Migrator(string dbPath,string nameSpace)
        {
            // New=True lets the connection create the database file when it does not exist.
            _connectionString = string.Format("Data Source={0};Version=3;New=True;", dbPath);
            _nameSpace = nameSpace;
        }

        public bool Migrate()
        {
            // Timeout 0 places no command timeout on migration statements.
            var options = new MigrationOptions { PreviewOnly = false, Timeout = 0 };

            var factory = new MigrationProcessorFactoryProvider().GetFactory("sqlite");

            var assembly = Assembly.GetExecutingAssembly();

            // The writer discards all output, so ShowSql produces no visible log.
            var announcer = new TextWriterAnnouncer(s=>{})
            {
                ShowElapsedTime = false,
                ShowSql = true
            };

            var context = new RunnerContext(announcer)
            {
                Namespace = _nameSpace
            };

            using (var processor = factory.Create(_connectionString, announcer, options))
            {
                var runner = new MigrationRunner(assembly, context, processor);
                var runMigration=false;
                // One unapplied migration is enough: MigrateUp then applies every pending one and
                // the loop stops.
                foreach (var migration in runner.MigrationLoader.LoadMigrations())
                {
                    if (!runner.VersionLoader.VersionInfo.HasAppliedMigration(migration.Value.Version))
                    {
                        runner.MigrateUp();
                        runMigration = true;
                        break;
                    }
                }

                // True only when at least one migration ran.
                return runMigration;
            }
        }
        private class MigrationOptions : IMigrationProcessorOptions
        {
            public bool PreviewOnly { get; set; }
            public int Timeout { get; set; }
            public string ProviderSwitches { get; set; }
        }
    }
}
