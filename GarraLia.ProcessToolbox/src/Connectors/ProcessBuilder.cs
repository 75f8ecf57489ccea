/*
 * Builds and runs a chain of consumers, each wrapped in a ThreadedQueue with its own worker task,
 * and starts producers and tasks resolved from the Unity container. Each new consumer queue goes
 * to the front of the queue list, so the list runs from the newest queue to the oldest. When a
 * queue's task ends canceled or faulted, the queue added just before it is canceled as well.
 * Cancel, WaitAll and Dispose all act on the shared queue list: callers add consumers, run
 * producers, then call Wait or WaitAll and finally Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ProcessToolbox.Interfaces;
using Unity;
using Unity.Lifetime;

namespace GarraLia.ProcessToolbox.Connectors
{
    public class ProcessBuilder : IDisposable
    {
        #region Fields
        private readonly IUnityContainer _container;
        /// <summary>
        /// Index 0 always holds the most recently added consumer queue, because AddConsumer inserts
        /// at the front.
        /// </summary>
        private readonly List<IThreadedQueue> _queues;
        /// <summary>
        /// Only RunProducer adds entries here.
        /// </summary>
        private readonly List<IProcessItem> _items; // all registered items
        #endregion

        #region Constructor
        public ProcessBuilder(IUnityContainer container)
        {
            _container = container;
            _queues = new List<IThreadedQueue>();
            _items = new List<IProcessItem>();
        }

        #endregion

        #region Dependencies

        [Dependency]
        public ILogger Log { get; set; }

        [Dependency]
        public IFileSystem FileSystem { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// While a RunProducer call is inside Start, the producer is canceled; otherwise the first
        /// running queue in list order, which is the newest, is canceled.
        /// </summary>
        public void Cancel()
        {
            // Read once into a local because RunProducer can clear the volatile field on another
            // thread between the null check and the call.
            var producer = _currentProducer;
            if (producer != null)
            {
                producer.Cancel();
            }
            else
            {
                StopFirstConsumer();
            }
        }

        /// <summary>
        /// Registers T as a singleton built with the given constructor arguments, resolves it and
        /// wraps it in a started ThreadedQueue. A null capacity gives an unbounded queue. The
        /// returned queue is the sink that callers feed.
        /// </summary>
        public IItemSink<W> AddConsumer<T, W>(string name, int? capacity = null, params object[] constructorParams) where T : IItemSink<W>
        {
            _container.RegisterType<T>(new ContainerControlledLifetimeManager(),
                                       new Unity.Injection.InjectionConstructor(constructorParams));
            var consumer = _container.Resolve<T>();
            var consumerQueue = new ThreadedQueue<W>(name, Log, FileSystem, consumer, capacity);
            // chercher la queue d'après s'il y en a
            var nextConsumer = _queues.FirstOrDefault();
            // Taking the current front first and inserting afterwards gives each queue a link to
            // the queue that was added just before it.
            _queues.Insert(0, consumerQueue);
            // The continuation runs on every kind of task completion, but StopNextConsumer only
            // acts when the task was canceled or faulted.
            consumerQueue.Task.ContinueWith(t => StopNextConsumer(consumerQueue, nextConsumer));
            return consumerQueue;
        }

        /// <summary>
        /// Non-null only while RunProducer is running Start, so Cancel on another thread can reach
        /// the active producer.
        /// </summary>
        private volatile IItemProducer _currentProducer;

        /// <summary>
        /// Start runs on the calling thread. The finally clears the field even when Start throws,
        /// so a later Cancel falls back to stopping the first consumer.
        /// </summary>
        public IItemProducer RunProducer<T>(params object[] constructorParams) where T : IItemProducer
        {
            try
            {
                _currentProducer = Add<T>(constructorParams);
                _items.Add(_currentProducer);
                _currentProducer.Start();
                return _currentProducer;
            }
            finally
            {
                _currentProducer = null;
            }
        }

        public void Run<T>(params object[] constructorParams) where T : IProcessTask
        {
            var task = Add<T>(constructorParams);
            task.Start();
        }

        /// <summary>
        /// Polls every 100 ms until each queue's task has left WaitingToRun. Queues are checked one
        /// after another.
        /// </summary>
        public void WaitRunning()
        {
            foreach (var queue in _queues)
            {
                while (queue.Task.Status == TaskStatus.WaitingToRun)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Each sink is closed with End before its task is awaited, so a queue's worker can drain
        /// and finish. A queue whose task was canceled or faulted makes Task.Wait throw an
        /// AggregateException, and any later sinks are then skipped.
        /// </summary>
        public void Wait(params IItemSink[] sink)
        {
            foreach (var item in sink)
            {
                var queue = item as IThreadedQueue;
                item.End();
                if (queue != null)
                {
                    queue.Task.Wait();
                }
            }
        }

        /// <summary>
        /// Waits for every queue task. If the caller passes the exception its own thread hit, the
        /// first running queue is canceled and adding is closed on the other running queues so
        /// their loops can end. The caller's exception is always rethrown wrapped in an
        /// AggregateException.
        /// </summary>
        public void WaitAll(Exception mainThreadException = null)
        {
            // attendre la fin des taches
            try
            {
                // terminer les taches en cours (main thread threw)
                if (mainThreadException != null)
                {
                    // the firsts queues loop to get items until the end (ooQueue loop)
                    // notify running tasks that we don't accept items anymore, they would be faster to produce (and throw exception)
                    StopFirstConsumer();
                    // unblock tasks (end does not stop task's loop - status is running)
                    foreach (var item in _queues.Where(q => q.Task.Status == TaskStatus.Running).Cast<IItemSink>())
                    {
                        item.End();
                    }
                }
                // attendre que tout soit terminé
                Task.WaitAll(_queues.Select(q => q.Task).ToArray());
            }
            catch (AggregateException aex)
            {
                // For example, two failed queues plus an IOException from the caller give one
                // AggregateException with three inner exceptions. An AggregateException from the
                // caller is not merged and only the wait's exception is rethrown.
                if (mainThreadException != null &&
                    !(mainThreadException is AggregateException))
                {
                    // add the current exception (only first one)
                    throw new AggregateException(aex.InnerExceptions.Concat(new[] { mainThreadException }));
                }
                throw;
            }
            // Reached only when every queue ended normally, so the caller's exception is still
            // reported.
            if (mainThreadException != null)
            {
                throw new AggregateException(mainThreadException);
            }
        }
        #endregion

        #region Disposable
        /// <summary>
        /// Disposing a queue releases its cancellation source. The finally clears the list even
        /// when a Dispose call throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                foreach (var queue in _queues)
                {
                    queue.Dispose();
                }
            }
            finally
            {
                _queues.Clear();
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Registers T with no lifetime manager and the given constructor arguments, then resolves
        /// it. Each call replaces the earlier registration for T.
        /// </summary>
        private T Add<T>(params object[] constructorParams)
        {
            _container.RegisterType<T>(new Unity.Injection.InjectionConstructor(constructorParams));
            return _container.Resolve<T>();
        }

        /// <summary>
        /// Only the first queue whose task is Running in list order is canceled. That is the newest
        /// running queue, and the cancellation reaches older ones through StopNextConsumer.
        /// </summary>
        private void StopFirstConsumer()
        {
            // arrêter la première tache
            var queueprogress = _queues.FirstOrDefault(c => c.Task.Status == TaskStatus.Running);
            if (queueprogress != null)
            {
                queueprogress.Cancel();
            }
        }

        /// <summary>
        /// Cancellation passes backwards through the list one link at a time: queue A canceled or
        /// faulted cancels the queue added before A, whose own continuation then cancels the next.
        /// A normal completion passes nothing on.
        /// </summary>
        private void StopNextConsumer(IThreadedQueue consumer, IThreadedQueue nextConsumer)
        {
            // arrêter la tache d'après
            if (consumer.Task.IsCanceled || consumer.Task.IsFaulted)
            {
                if (nextConsumer != null)
                {
                    nextConsumer.Cancel();
                }
            }
        }
        #endregion
    }
}
