using System;
using System.Reflection;
using FluentMigrator.Expressions;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Generators;
using FluentMigrator.Runner.Generators.SQLite;
using FluentMigrator.Runner.Initialization;
using FluentMigrator.Runner.Processors;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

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
            _connectionString = string.Format("Data Source={0};Version=3;New=True;Enlist=False;", dbPath);
            _nameSpace = nameSpace;
        }

        public bool Migrate()
        {
            var assembly = Assembly.GetExecutingAssembly();

            // No logger is added, so the runner's output (SQL included) is discarded. The SQLite
            // processor finds the ADO.NET provider itself (Mono.Data.Sqlite under Mono).
            using (var services = new ServiceCollection()
                       .AddFluentMigratorCore()
                       .ConfigureRunner(rb => rb
                           .AddSQLite()
                           .WithGlobalConnectionString(_connectionString)
                           .ScanIn(assembly).For.Migrations())
                       .AddScoped<SQLiteGenerator>(sp => new UniqueIndexSQLiteGenerator(new SQLiteQuoter(false), sp.GetRequiredService<IOptions<GeneratorOptions>>()))
                       // Loose, as FluentMigrator 1.x was: what SQLite lacks (foreign keys) is skipped.
                       .Configure<GeneratorOptions>(o => o.CompatibilityMode = CompatibilityMode.LOOSE)
                       .Configure<TypeFilterOptions>(o => o.Namespace = _nameSpace)
                       // Timeout 0 places no command timeout on migration statements.
                       .Configure<ProcessorOptions>(o => { o.PreviewOnly = false; o.Timeout = TimeSpan.Zero; })
                       .BuildServiceProvider(false))
            using (var scope = services.CreateScope())
            {
                var runner = (MigrationRunner)scope.ServiceProvider.GetRequiredService<IMigrationRunner>();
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

        /// <summary>
        /// SQLite cannot add a UNIQUE column with ALTER TABLE. The unique index that Unique(name)
        /// declares beside a new column is created on its own, so the column is added without the
        /// keyword, as FluentMigrator before 5.x wrote it.
        /// </summary>
        private class UniqueIndexSQLiteGenerator : SQLiteGenerator
        {
            public UniqueIndexSQLiteGenerator(SQLiteQuoter quoter, IOptions<GeneratorOptions> options) : base(quoter, options)
            {
            }

            public override string Generate(CreateColumnExpression expression)
            {
                expression.Column.IsUnique = false;
                return base.Generate(expression);
            }
        }
    }
}
