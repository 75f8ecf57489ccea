using System.Data;
using Mono.Data.Sqlite;
using System.Linq;
using Dapper;

namespace GarraLia.DataAccess {
    /// <summary>
    /// Provide static methods for database management
    /// </summary>
    internal static class SQLiteUtil
    {
        /// <summary>
        /// Registers the custom SQL functions once per process, before the first use of this class.
        /// Queries that call them rely on this having run.
        /// </summary>
        static SQLiteUtil()
        {
            SqliteFunction.RegisterFunction(typeof(SQLiteIsWarningState));
            SqliteFunction.RegisterFunction(typeof(SQLiteIsErrorState));
            SqliteFunction.RegisterFunction(typeof(SQLiteIsRemovedState));
            SqliteFunction.RegisterFunction(typeof(SQLiteGetFileExtension));
        }

        /// <summary>
        /// Vacuum database, create a new file with all pending transaction
        /// </summary>
        /// <param name="dbFileName">Database file</param>
        public static void VacuumDatabase(string dbFileName)
        {
            // The connection is disposed when the using block ends, whether or not VacuumDatabase
            // closed it.
            using (var connection = new SqliteConnection($"Data Source={dbFileName}"))
            {
                VacuumDatabase(connection);
            }
        }

        /// <summary>
        /// Vacuum database, create a new file with all pending transaction
        /// </summary>
        /// <param name="connection">Database connection</param>
        public static void VacuumDatabase(this IDbConnection connection)
        {
            // A connection that arrives closed is opened only for the VACUUM and then closed
            // again. An already open connection is left open.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                connection.Execute("VACUUM");
                connection.Close();
            }
            else
            {
                connection.Execute("VACUUM");
            }
        }

        /// <summary>
        /// Check table integrity.
        /// </summary>
        /// <param name="connection">Database connection</param>
        public static bool CheckIntegrity(this IDbConnection connection)
        {
            var s = "";
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                s = connection.Query<string>("PRAGMA INTEGRITY_CHECK").FirstOrDefault();
                connection.Close();
            }
            else
            {
                s = connection.Query<string>("PRAGMA INTEGRITY_CHECK").FirstOrDefault();
            }

            // The comparison ignores case.
            return string.Compare(s, "ok", true) == 0;
        }

        /// <summary>
        /// Return database version, corresponding to pragma user_version
        /// </summary>
        /// <param name="connection">Database connection</param>
        /// <returns>Database version</returns>
        public static long GetUserVersion(this IDbConnection connection)
        {
            // user_version is 0 on a new database, which makes it a starting point for schema
            // versioning.
            long version=0;
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                version = connection.Query<long>("PRAGMA user_version").Single();
                connection.Close();
            }
            else
            {
                version = connection.Query<long>("PRAGMA user_version").Single();
            }

            return version;
        }
    }
}
