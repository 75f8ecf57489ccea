/*
 * Hands out one SQLite connection per thread to a single database file and serializes transactions
 * across threads. A read-write repository runs the FluentMigrator migrations each time it opens a
 * connection, before opening it, while a read-only one opens with Read Only=True and does not
 * migrate on open. Every opened connection is also recorded in a shared list, which doubles as the
 * lock object, so ClosePendingSessions can close connections that belong to other threads.
 * Transactions pass through a single AutoResetEvent gate, and the database user version is cached
 * until the next migration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;
using System.Threading;
using NLog;
using GarraLia.DataAccess.Migrations;
using GarraLia.ServiceCommon.Repositories;

namespace GarraLia.DataAccess.Repositories
{
    internal class SqliteBaseRepository : IDisposable
    {
        #region Constants

        /// <summary>
        /// Default Timeout of 60 s makes SQLite wait up to a minute on a locked database before
        /// failing.
        /// </summary>
        // Enlist=False: the code uses no ambient transactions. Under the running service (Mono) a
        // pool thread was seen carrying one, and Mono.Data.Sqlite enlisted the connection in it, so
        // the connection kept report.db locked and a backup's report insert waited 60 s on it.
        private const string ReadWriteString = "Data Source={0};Cache Size=10240;Default Timeout=60;Enlist=False";
        private const string ReadOnlyString = "Data Source={0};Cache Size=10240;Default Timeout=60;Read Only=True;Enlist=False";
        #endregion

        #region Fields

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each thread sees only its own connection; a connection opened on one thread is never
        /// returned to another.
        /// </summary>
        private readonly ThreadLocal<IDbConnection> _sessionHolder;
        private readonly string _databasePath;
        private readonly string _migratorNamespace;
        private readonly bool _readOnly;

        private long? _userVersion;


        private readonly List<IDbConnection> _openSessions;
        private readonly Dictionary<IDbConnection, string> _traceOpenSession;
        /// <summary>
        /// Starts signaled, so the first caller gets a transaction at once; each successful wait
        /// closes it again.
        /// </summary>
        private readonly AutoResetEvent _transactionEvent;

        #endregion

        #region Constructor

        public SqliteBaseRepository(string databasePath, string migratorNamespace,bool readOnly = true)
        {
            _sessionHolder = new ThreadLocal<IDbConnection>();
            _databasePath = databasePath;
            _migratorNamespace = migratorNamespace;
            _readOnly = readOnly;
            _openSessions = new List<IDbConnection>();
            _traceOpenSession = new Dictionary<IDbConnection, string>();
            _transactionEvent = new AutoResetEvent(true);
        }

        #endregion

        #region Interface Implementation

        public IDbConnection GetDbConnection()
        {
            lock (_openSessions)
            {
                var session = _sessionHolder.Value;
                // A closed connection, for instance one shut by ClosePendingSessions, counts as
                // missing and is replaced by a fresh one.
                if (session == null || session.State != ConnectionState.Open)
                {
                    // Migration runs on a separate Migrator connection before this one opens, so
                    // the new connection sees the migrated schema.
                    if (!_readOnly)
                        MigrateDatabase();

                    session = new SqliteConnection(string.Format(_readOnly?ReadOnlyString:ReadWriteString, _databasePath));
                    session.Open();
                    _sessionHolder.Value = session;
                    _openSessions.Add(session);

                }
            }
            return _sessionHolder.Value;
        }

        public void CloseCurrentSession()
        {
            lock (_openSessions)
            {
                var session = _sessionHolder.Value;
                if (session != null)
                {
                    // Only the calling thread's connection is closed; other threads keep theirs.
                    _openSessions.Remove(session);
                    session.Close();
                    session.Dispose();
                    _sessionHolder.Value = null;
                }
            }
        }

        public void ClosePendingSessions()
        {
            lock (_openSessions)
            {
                // Connections are closed but stay in the list and in their threads' slots.
                foreach (var session in _openSessions)
                {
                    if (session.State == ConnectionState.Open)
                    {
                        session.Close();
                    }
                }
            }
        }

        public IRepositoryTransaction CreateDbTransaction()
        {
            // Waits at most 60000 ms, that is 60 s, for the gate; the event is handed to
            // RepositoryTransaction together with the new transaction.
            if (_transactionEvent.WaitOne(60000))
            {
                try
                {
                    return new RepositoryTransaction(GetDbConnection().BeginTransaction(), _transactionEvent);
                }
                catch
                {
                    // If opening the connection or beginning the transaction throws, the gate is
                    // reopened so other threads are not left waiting 60 s.
                    _transactionEvent.Set();
                    throw;
                }
            }
            _logger.Error("{0} Timed out could not get Transaction...............",Thread.CurrentThread.Name);
            throw new Exception($"{Thread.CurrentThread.Name} : Could not get database transaction");
        }
        
        public void VacuumDatabase()
        {
            GetDbConnection().VacuumDatabase();
        }

        public bool CheckIntegrity()
        {
            return GetDbConnection().CheckIntegrity();
        }

        public bool MigrateDatabase()
        {
            _userVersion = null;
            var migrator = new Migrator(_databasePath,_migratorNamespace);
            return migrator.Migrate();
        }

        public void Dispose()
        {
            _transactionEvent?.Dispose();
            CloseCurrentSession();
            ClosePendingSessions();
        }

        public long GetUserVersion()
        {
            if (!_userVersion.HasValue)
            {
                _userVersion = GetDbConnection().GetUserVersion();
            }
            return _userVersion.Value;
        }
        #endregion
    }
}
