/*
 * Wraps an IItemSink<T> behind a BlockingCollection and a task that the constructor starts, so
 * callers add items while the wrapped consumer handles them on its own thread. Process and Abort
 * only enqueue, End closes adding, and Cancel trips the token that the worker loop watches. On
 * cancellation the worker passes any leftover items to the consumer's Abort. The wrapped
 * consumer's End is called once the loop exits by any path after Init has succeeded.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ProcessToolbox.Interfaces;

namespace GarraLia.ProcessToolbox.Connectors
{
    /// <summary>
    /// Lets ProcessBuilder wait on and cancel a queue without knowing its item type.
    /// </summary>
    interface IThreadedQueue : IDisposable
    {
        Task Task { get; }

        void Cancel();
    }

    internal class ThreadedQueue<T> : IItemSink<T>, IThreadedQueue
    {
        private readonly string _name;
        private readonly ILogger _log;
        private readonly IFileSystem _fileSystem;
        private readonly IItemSink<T> _consumer;
        private readonly BlockingCollection<T> _queue;
        /// <summary>
        /// Not readonly because Dispose swaps it to null, which Cancel checks before use.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;
        private readonly Task _task;

        public ThreadedQueue(string name, ILogger log, IFileSystem fileSystem, IItemSink<T> consumer, int? capacity)
        {
            _name = name;
            _log = log;
            _fileSystem = fileSystem;
            _consumer = consumer;
            _cancelTokenSource = new CancellationTokenSource();
            // With a capacity, Add blocks while the collection is full.
            _queue = capacity.HasValue ? new BlockingCollection<T>(capacity.Value) : new BlockingCollection<T>();
            // The token is also passed to the Task, so a cancel before the task begins running
            // leaves it Canceled without running ProcessItems.
            _task = new Task(ProcessItems, _cancelTokenSource.Token);
            _task.Start();
        }

        internal IItemSink<T> Consumer { get { return _consumer; } }

        /// <summary>
        /// Runs on the queue's task. Init sits outside the try, so an exception from Init skips the
        /// drain and the consumer's End.
        /// </summary>
        private void ProcessItems()
        {
            using (_fileSystem.SuppressPromptCredentials())
            {
                _log.Info("{0} queue started.", _name);
                _consumer.Init();
                try
                {
                    // Ends normally once End has closed adding and the collection is empty. A
                    // canceled token throws OperationCanceledException instead.
                    foreach (var item in _queue.GetConsumingEnumerable(_cancelTokenSource.Token))
                    {
                        _consumer.Process(item);
                    }
                    _log.Info("{0} queue stopped.", _name);
                }
                catch (Exception ex)
                {
                    // Closing adding first makes later Process or Abort calls drop their items,
                    // and lets the drain loop below end when the collection is empty.
                    _queue.CompleteAdding();
                    if (ex is OperationCanceledException)
                    {
                        // some item may be available in the queue that's why we use it again
                        foreach (var item in _queue.GetConsumingEnumerable())
                        {
                            // Items still queued after a cancel go to Abort rather than Process.
                            _consumer.Abort(item);
                        }
                        _log.Warn("{0} queue aborted.", _name);
                    }
                    else
                    {
                        _log.Error(ex, "{0} queue terminated with error {1}.", _name, ex.Message);
                    }
                    // Rethrowing makes the task Canceled for a token cancellation and Faulted
                    // otherwise, which ProcessBuilder's continuation checks.
                    throw;
                }
                finally
                {
                    _consumer.End();
                }
            }
        }

        #region IItemSink<T> Members

        public Task Task { get { return _task; } }

        public void Cancel()
        {
            if (_cancelTokenSource != null)
            {
                _cancelTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Process method is blocking if the queue is full (backpressure) - by construction
        /// </summary>
        /// <param name="item"></param>
        public void Process(T item)
        {
            // Items arriving after adding is closed are dropped silently. An Add that races with
            // CompleteAdding turns its InvalidOperationException into OperationCanceledException.
            try
            {
                if (!_queue.IsAddingCompleted)
                    _queue.Add(item);
            }
            catch (InvalidOperationException)
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Enqueues exactly like Process. The worker chooses Process or Abort on the wrapped
        /// consumer depending on how its loop ends.
        /// </summary>
        public void Abort(T item)
        {
            try
            {
                if (!_queue.IsAddingCompleted)
                {
                    _queue.Add(item);
                }
            }
            catch (InvalidOperationException)
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Empty here, because the wrapped consumer's Init runs on the worker task.
        /// </summary>
        public void Init()
        {
        }

        /// <summary>
        /// The worker still finishes every queued item before it stops.
        /// </summary>
        public void End()
        {
            _queue.CompleteAdding();
        }

        #endregion
        public void Dispose()
        {
            // The exchange means only one caller disposes the source, and Cancel then sees null
            // and does nothing.
            Interlocked.Exchange(ref _cancelTokenSource, null)?.Dispose();
        }
    }
}
