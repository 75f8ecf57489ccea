using System.Collections.Concurrent;
using System.Data;
using Mono.Data.Sqlite;
using System.IO;
using System.Reflection;
using System.Threading;

namespace GarraLia.DataAccess
{
    /// <summary>
    /// Hands each thread its own open SQLite connection to one file and tracks every opened
    /// connection so all of them can be closed together.
    /// </summary>
    internal class DbConnectionFactory
    {
        private readonly ThreadLocal<IDbConnection> _threadConnection = new ThreadLocal<IDbConnection>();
        private readonly ConcurrentDictionary<IDbConnection, IDbConnection> _connectionList = new ConcurrentDictionary<IDbConnection, IDbConnection>();
        private readonly string _filename;

        public DbConnectionFactory(string filename)
        {
            _filename = filename;
        }

        static DbConnectionFactory()
        {
        }

        /// <summary>
        /// Get the current IDbConnection for this thread
        /// </summary>
        /// <remarks>/!\ Don't forget to call CloseConnection when operations are done /!\</remarks>
        /// <returns>the current IDbConnection for this thread</returns>
        public IDbConnection GetConnection()
        {
            // The first call on a thread opens the connection, and later calls on that thread
            // reuse it. Default Timeout is in seconds, so 60 lets a locked database be waited on
            // for 60 seconds.
            if (!_threadConnection.IsValueCreated)
            {
                var connection = new SqliteConnection($"Data Source={_filename};" +
                                                      "Cache Size=10240 ; " +
                                                      "Default Timeout=60;");
                _threadConnection.Value = connection;
                _threadConnection.Value.Open();
                _connectionList.TryAdd(connection, connection);
            }

            return _threadConnection.Value;
        }

        /// <summary>
        /// Close the connection for this thread
        /// </summary>
        public void CloseConnection()
        {
            if (_threadConnection.IsValueCreated)
            {
                IDbConnection t;
                // The connection is untracked before it is closed, so CloseAllConnections will not
                // close it a second time.
                _connectionList.TryRemove(_threadConnection.Value, out t);
                _threadConnection.Value.Close();
                // This disposes the ThreadLocal for every thread, not only the current one, so any
                // later use of this factory's thread slot will throw.
                _threadConnection.Dispose();
            }
        }

        public void CloseAllConnections()
        {
            // Works on a snapshot copy of the dictionary, so the loop can remove entries while
            // iterating.
            var keys = _connectionList.ToArray();
            foreach (var connection in keys)
            {
                IDbConnection t;
                _connectionList.TryRemove(connection.Value, out t);
                connection.Value.Close();
            }

            if (_threadConnection.IsValueCreated)
            {
                _threadConnection.Dispose();
            }
        }

        /// <summary>
        /// Create an empty database, base on database schema choose in ressources
        /// </summary>
        /// <param name="schemaName">the ressource name</param>
        public void CreateDatabase(string schemaName)
        {
            // CreateFile overwrites any existing file with an empty one. If the named resource is
            // not found, the database is left empty with no schema.
            SqliteConnection.CreateFile(_filename);
            var ressource = $"GarraLia.DataAccess.Schema.SQLite.{schemaName}";
            using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream(ressource))
            {
                if (s != null)
                {
                    using (var sr = new StreamReader(s))
                    {
                        // The schema script runs on this thread's shared connection, which stays
                        // open afterward.
                        using (var command = GetConnection().CreateCommand())
                        {
                            command.CommandText = sr.ReadToEnd();
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        public string GetIdentityId => "SELECT last_insert_rowid()";
    }
}
