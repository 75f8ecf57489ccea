/*
 * Hands out one open SQLite connection per calling thread for a single database file. Every opened
 * connection is also kept in a shared dictionary so they can all be closed together. GetConnection
 * opens lazily on a thread's first use, and CloseConnection ends only the caller's connection.
 * CloseAllConnections closes those of all threads. CreateDatabase replaces the file and runs an
 * embedded schema script on the caller's connection.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Reflection;
using System.Threading;
using System.Data.SQLite;
using System.IO;


namespace GarroTia.DataAccess
{
    class DbConnectionFactory
    {
        private readonly ThreadLocal<IDbConnection> _threadConnection;
        /// <summary>
        /// Used as a thread-safe set keyed by the connection itself, because the ThreadLocal alone
        /// gives no way to reach other threads' values.
        /// </summary>
        private readonly ConcurrentDictionary<IDbConnection, IDbConnection> _connectionList;
        private readonly string _filename;

        public DbConnectionFactory(string filename)
        {
            _threadConnection = new ThreadLocal<IDbConnection>();
            _connectionList = new ConcurrentDictionary<IDbConnection, IDbConnection>();

            _filename = filename;
        }

        public IDbConnection GetConnection()
        {
            // The null check covers a thread whose connection was cleared by CloseConnection.
            if (!_threadConnection.IsValueCreated || _threadConnection.Value == null)
            {
                // Cache Size evaluates to 10240, and BusyTimeout is 60000, letting a connection
                // wait on a locked database instead of failing at once.
                var cnn =
                    new SQLiteConnection("Data Source=" + _filename + ";Cache Size=" + 10 * 1024 +
                                         " ; BusyTimeout=60000;" );
                _threadConnection.Value = cnn;
                _threadConnection.Value.Open();
                _connectionList.TryAdd(cnn, cnn);
            }
            return _threadConnection.Value;
        }

        static DbConnectionFactory()
        {
        }


        public void CloseConnection()
        {
            if (_threadConnection.IsValueCreated && _threadConnection.Value != null)
            {
                IDbConnection dummy = null;
                _connectionList.TryRemove(_threadConnection.Value, out dummy);
                _threadConnection.Value.Close();
                // Clears only the calling thread's slot; its next GetConnection opens a new one.
                _threadConnection.Value = null;
            }

        }

        public void CloseAllConnections()
        {
            // Iterates a snapshot, so entries can be removed from the dictionary while looping.
            foreach (var element in _connectionList.ToArray())
            {
                IDbConnection dummy;
                _connectionList.TryRemove(element.Value, out dummy);
                element.Value.Close();

            }

            // Disposed only when the calling thread had a value; after disposal any GetConnection
            // call throws ObjectDisposedException.
            if (_threadConnection.IsValueCreated)
                _threadConnection.Dispose();

        }

        public void CreateDatabase(string schemaName)
        {

            // Creates an empty file, replacing any existing database at that path.
            SQLiteConnection.CreateFile(_filename);

            // For example schemaName "create.sql" gives
            // GarroTia.DataAccess.Schema.SQLite.create.sql; if no resource has that name, the new
            // file stays empty.
            var resourcePath =
                string.Format("GarroTia.DataAccess.Schema.SQLite.{0}", schemaName);
            var assembly = Assembly.GetExecutingAssembly();
            using (var stream = assembly.GetManifestResourceStream(resourcePath))
            {
                if (stream != null)
                    using (var reader = new StreamReader(stream))
                    {

                        using (var command = GetConnection().CreateCommand())
                        {
                            // The whole script runs as a single command text.
                            command.CommandText = reader.ReadToEnd();
                            command.ExecuteNonQuery();
                        }
                    }
            }

        }





        /// <summary>
        /// Returns SQL text only; last_insert_rowid is tracked per connection, so it must run on
        /// the same thread's connection that did the insert.
        /// </summary>
        public string GetIdentityId
        {
            get { return ("SELECT last_insert_rowid()"); }
        }

    }

}
