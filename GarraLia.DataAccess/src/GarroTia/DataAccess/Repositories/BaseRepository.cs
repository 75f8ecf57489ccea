/*
 * Implements IBaseRepository by forwarding every transaction, connection, session, vacuum,
 * integrity, migration, version and Dispose call unchanged to the SqliteBaseRepository passed to
 * the constructor. It adds only an IFileSystem, resolved from the service locator, for derived
 * classes to use.
 */
using System;
using System.Data;
using Microsoft.Practices.ServiceLocation;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.DataAccess.Repositories
{
    internal class BaseRepository : IBaseRepository, IDisposable
    {
        /// <summary>
        /// Holds the only database access this class has; every public method delegates to it, so
        /// several wrappers built on one instance share one database.
        /// </summary>
        private readonly SqliteBaseRepository _sqliteRepository;

        protected IFileSystem FileSystem { get; private set; }

        public BaseRepository(SqliteBaseRepository sqliteRepository)
        {
            _sqliteRepository = sqliteRepository;
            // Resolved once at construction, so the service locator must already be configured
            // before any repository is created.
            FileSystem = ServiceLocator.Current.GetInstance<IFileSystem>();
        }

        public IRepositoryTransaction CreateDbTransaction()
        {
            return _sqliteRepository.CreateDbTransaction();
        }

        public IDbConnection GetDbConnection()
        {
            return _sqliteRepository.GetDbConnection();
        }

        /// <summary>
        /// Maps to CloseCurrentSession, leaving other pending sessions open until
        /// ClosePendingSessions is called.
        /// </summary>
        public void CloseSession()
        {
            _sqliteRepository.CloseCurrentSession();
        }

        public void ClosePendingSessions()
        {
            _sqliteRepository.ClosePendingSessions();
        }

        public void VacuumDatabase()
        {
            _sqliteRepository.VacuumDatabase();
        }

        public bool CheckIntegrity()
        {
            return _sqliteRepository.CheckIntegrity();
        }

        public bool MigrateDatabase()
        {
            return _sqliteRepository.MigrateDatabase();
        }

        /// <summary>
        /// Disposing the wrapper also disposes the wrapped SqliteBaseRepository, so any other
        /// object built on the same instance loses its database as well.
        /// </summary>
        public void Dispose()
        {
            _sqliteRepository.Dispose();
        }

        public long GetDbUserVersion()
        {
            return _sqliteRepository.GetUserVersion();
        }
    }
}
