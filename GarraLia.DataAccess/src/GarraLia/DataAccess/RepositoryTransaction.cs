/*
 * Wraps a database transaction so that disposing it also disposes the transaction, logs a warning
 * if it stayed open more than five seconds, and sets the AutoResetEvent given at construction.
 * Commit and Rollback pass through to the wrapped transaction and throw once the wrapper is
 * disposed.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Threading;
using NLog;
using GarraLia.ServiceCommon.Repositories;

namespace GarraLia.DataAccess
{
    public class RepositoryTransaction : IRepositoryTransaction
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private IDbTransaction _transaction;
        /// <summary>
        /// Set once, on the first Dispose(true), which releases one thread waiting on it.
        /// </summary>
        private AutoResetEvent _transpoolAREvent;
        /// <summary>
        /// Started in the constructor, so it measures the time from construction to disposal.
        /// </summary>
        private readonly Stopwatch _timer;

        public RepositoryTransaction(IDbTransaction transaction, AutoResetEvent transpoolArEvent)
        {
            _timer = new Stopwatch();
            _timer.Start();
            _transaction = transaction;
            _transpoolAREvent = transpoolArEvent;
        }

        /// <summary>
        /// Returns the real transaction.
        /// </summary>
        public IDbTransaction Transaction
        {
            get { return _transaction; }
        }

        private bool _disposed;

        protected virtual void Dispose(bool disposing)
        {
            // Only the first call does any work, so a repeated Dispose neither disposes the
            // transaction twice nor sets the event again.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_transaction != null)
                    {
                        _transaction.Dispose();
                    }
                    if (_timer.IsRunning)
                    {
                        _timer.Stop();

                        // For example, 7,250 ms elapsed exceeds the limit and is logged as "7.25
                        // seconds".
                        if (_timer.Elapsed.TotalSeconds > 5)
                        {
                            _logger.Warn("Transaction duration : {0:0.00} seconds",
                                         _timer.Elapsed.TotalMilliseconds / 1000);
                        }
                    }
                    if (_transpoolAREvent != null)
                    {
                        _transpoolAREvent.Set();
                    }
                }
                // After disposal the Transaction property returns null.
                _transaction = null;
                _transpoolAREvent = null;
            }
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Commit()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("Resource was disposed.");
            }
            // A wrapper built with a null transaction makes Commit a no-op instead of throwing.
            if (_transaction != null)
            {
                _transaction.Commit();
            }
        }

        public void Rollback()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("Resource was disposed.");
            }
            if (_transaction != null)
            {
                _transaction.Rollback();
            }
        }
    }
}
