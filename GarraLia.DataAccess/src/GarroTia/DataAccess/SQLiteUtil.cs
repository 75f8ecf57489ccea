using System.Data;
using System.Data.SQLite;
using Dapper;
using System.Linq;

namespace GarroTia.DataAccess
{
    public static class SQLiteUtil
    {
        /// <summary>
        /// Registration happens only on first use of SQLiteUtil, so the custom functions are
        /// missing from connections opened before that.
        /// </summary>
        static SQLiteUtil()
        {
            SQLiteFunction.RegisterFunction(typeof (SQLiteIsWarningState));
            SQLiteFunction.RegisterFunction(typeof (SQLiteIsErrorState));
            SQLiteFunction.RegisterFunction(typeof (SQLiteIsRemovedState));
            SQLiteFunction.RegisterFunction(typeof (SQLiteGetFileExtension));
        }

        public static void VacuumDatabase(string dbFileName)
        {
            using (var cnn = new SQLiteConnection("Data Source=" + dbFileName))
            {
                VacuumDatabase(cnn);
            }
        }

        /// <summary>
        /// Vaccuum database
        /// </summary>
        /// <param name="connection">The connection.</param>
        public static void VacuumDatabase(IDbConnection connection)
        {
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
        /// Check database integrity
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>True if database is ok</returns>
        public static bool CheckIntegrity(IDbConnection connection)
        {
            string res = "";

            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                // INTEGRITY_CHECK returns one row, "ok", for a sound database; otherwise it
                // returns one row per problem, so only the first row is compared.
                res = connection.Query<string>("PRAGMA INTEGRITY_CHECK").FirstOrDefault();
                connection.Close();
            }
            else
            {
                res = connection.Query<string>("PRAGMA INTEGRITY_CHECK").FirstOrDefault();
            }

            return string.Compare(res, "ok", true) == 0;
        }

        /// <summary>
        /// Gets the user version.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns></returns>
        public static long GetUserVersion(IDbConnection connection)
        {
            long res = 0;

            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                res = connection.Query<long>("PRAGMA user_version").Single();
                connection.Close();
            }
            else
            {
                res = connection.Query<long>("PRAGMA user_version").Single();
            }

            return res;
        }
    }
}
