/*
 * Implements IBaseRepository by passing each call straight to the one SqliteBaseRepository given
 * to the constructor and returning its result unchanged.
 */
using System.Data;
using GarraLia.ServiceCommon.Repositories;
using Unity;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon;

namespace GarraLia.DataAccess.Repositories
{
    internal class BaseRepository : IBaseRepository
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so every method here acts on the same
        /// backing repository and its sessions.
        /// </summary>
        readonly SqliteBaseRepository _sqliteRepository;

        /// <summary>
        /// Unity sets these properties after the constructor runs, so they are still null inside
        /// the constructor.
        /// </summary>
        [Dependency]
        protected internal IFileSystem FileSystem { get; set; }

        [Dependency]
        protected internal IServicePlatformFactory PlatformFactory { get; set; }

        public BaseRepository(SqliteBaseRepository sqliteRepository)
        {
            _sqliteRepository = sqliteRepository;
        }

        public IRepositoryTransaction CreateDbTransaction()
        {
            return _sqliteRepository.CreateDbTransaction();
        }

        public IDbConnection GetDbConnection()
        {
            return _sqliteRepository.GetDbConnection();
        }

        public void CloseSession()
        {
            // Calls CloseCurrentSession on the backing repository, while ClosePendingSessions
            // below calls its own counterpart.
            _sqliteRepository.CloseCurrentSession();
        }

        public void ClosePendingSessions()
        {
            _sqliteRepository.ClosePendingSessions();
        }

        /// <summary>
        /// Execute VACUUM on the database to reclaim any free space
        /// </summary>
        public void VacuumDatabase()
        {
            _sqliteRepository.VacuumDatabase();
        }

        /// <summary>
        /// Execute "PRAGMA integrity_check" on the database to check that it's in good shape
        /// </summary>
        public bool CheckIntegrity()
        {
            return _sqliteRepository.CheckIntegrity();
        }

        public bool MigrateDatabase()
        {
            return _sqliteRepository.MigrateDatabase();
        }

        public void Dispose()
        {
            // Disposal goes to the backing repository, so this object should not be used after the
            // call.
            _sqliteRepository.Dispose();
        }

        public long GetDbUserVersion()
        {
            return _sqliteRepository.GetUserVersion();
        }
    }
}
