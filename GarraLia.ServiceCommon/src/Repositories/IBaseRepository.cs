/*
 * Base of the database repositories: it hands out transactions and the raw connection, and offers
 * vacuum, integrity, migration and version calls.
 */
using System;
using System.Data;

namespace GarraLia.ServiceCommon.Repositories
{
    public interface IBaseRepository : IDisposable
    {
        IRepositoryTransaction CreateDbTransaction();

        IDbConnection GetDbConnection();

        void CloseSession();

        void ClosePendingSessions();
        void VacuumDatabase();
        bool CheckIntegrity();
        bool MigrateDatabase();
        long GetDbUserVersion();
    }
}
