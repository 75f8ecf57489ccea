/*
 * Wraps a database transaction and times it from construction until disposal. The first Dispose
 * disposes the transaction, logs a warning if more than five seconds have passed, and calls Set on
 * the AutoResetEvent passed in, which releases one thread waiting on it. Commit and Rollback pass
 * through to the transaction until disposal, and throw afterwards.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Threading;
using log4net;
using GarraLia.ServiceCommon.Repositories;

namespace GarroTia.DataAccess
{
    public class RepositoryTransaction : IRepositoryTransaction
    {
        private static readonly ILog _logger = LogManager.GetLogger("RepositoryTransaction");
        private  IDbTransaction _transaction;
        private AutoResetEvent _transpoolAREvent;
        /// <summary>
        /// Started in the constructor, so the time measured runs until the first Dispose, not just
        /// until Commit.
        /// </summary>
        private readonly Stopwatch _timer;
        private bool _disposed;

        public RepositoryTransaction(IDbTransaction transaction, AutoResetEvent transpoolArEvent)
        {
            _timer = new Stopwatch();
            _timer.Start();
            _transaction = transaction;
            _transpoolAREvent = transpoolArEvent;
        }

        public IDbTransaction Transaction
        {
            get { return _transaction; }
        }

        protected virtual void Dispose(bool disposing)
        {

            // Only the first call does any work, because _disposed is set at the end of it.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_transaction != null)
                        _transaction.Dispose();
                    if (_timer.IsRunning)
                    {
                        _timer.Stop();
                        if (_timer.Elapsed.TotalSeconds > 5)
                        {
                            // For example, 7250 elapsed milliseconds divided by 1000 is logged as
                            // "7.25 seconds".
                            _logger.WarnFormat("Transaction duration : {0:0.00} seconds", _timer.Elapsed.TotalMilliseconds/1000);
                        }
                    }
                    if(_transpoolAREvent!=null)
                        _transpoolAREvent.Set();
                }

                _transaction = null;
                _transpoolAREvent = null;
            }
            _disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Commit()
        {
            if (_disposed)
                throw new ObjectDisposedException("Resource was disposed.");

            // If the wrapped transaction is null, Commit does nothing and does not throw.
            if (_transaction != null)
                _transaction.Commit();
        }

        public void Rollback()
        {
            if (_disposed)
                throw new ObjectDisposedException("Resource was disposed.");

            if (_transaction != null)
                _transaction.Rollback();

        }
    }
}
