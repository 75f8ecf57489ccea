/*
 * Runs queued SequentialJobs one at a time from a one-second timer. Quartz jobs call Enqueue from
 * their own threads. Each tick dequeues at most one job and runs it on the timer thread, and
 * _execLock stops ticks that overlap a long job from starting another. The queue lock guards the
 * queue, the transfer check and the pending-job snapshot. Nothing queued runs until Start is
 * called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using GarraLia.ServiceCommon.Business;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.Business.Jobs
{
    public class SequentialJobProcessor
    {
        private readonly Queue<SequentialJob> _jobs;
        private readonly Timer _timer;
        private readonly object _execLock;

        private SequentialJob _currentJob;

        internal SequentialJobProcessor()
        {
            _jobs = new Queue<SequentialJob>();
            // With AutoReset the timer fires every second. Elapsed runs on the thread pool, so
            // handlers can overlap while a job is still running.
            _timer = new Timer { Interval = 1000d, AutoReset = true };
            _timer.Elapsed += TimerElapsed;
            _execLock = new object();
        }

        internal void Start()
        {
            _timer.Start();
        }

        internal void Stop()
        {
            _timer.Stop();
        }

        /// <summary>
        /// True while the timer is enabled, whether or not a job is executing.
        /// </summary>
        public bool IsRunning => _timer.Enabled;

        internal void Enqueue(SequentialJob job)
        {
            lock (_jobs)
            {
                // Drops a job whose key matches one already queued. The job now running is not
                // compared.
                if (_jobs.All(j => !j.Key.Equals(job.Key)))
                    _jobs.Enqueue(job);
            }
        }

        private void ExecuteNextJob()
        {
            // A tick that finds a job still running returns at once instead of waiting.
            if (!System.Threading.Monitor.TryEnter(_execLock))
            {
                return;
            }
            try
            {
                SequentialJob job = null;
                
                lock (_jobs)
                {
                    if (_jobs.Count > 0)
                    {
                        job = _jobs.Dequeue();
                    }
                }
                _currentJob = job;
                if (job != null && !job.IsCanceled)
                {
                    // An Update job goes back to the end of the queue while any other kind is
                    // waiting. For example, the queue [Update, Sync] becomes [Sync, Update], so
                    // Sync runs on the next tick and Update on the one after. The return still
                    // runs the finally block.
                    if (job.Kind == JobKind.Update)
                    {
                        lock (_jobs)
                        {
                            if (_jobs.Any(j => j.Kind != JobKind.Update))
                            {
                                _jobs.Enqueue(job);
                                return;
                            }
                        }
                        job.Execute();
                    }
                    else
                        job.Execute();
                }
            }
            finally
            {
                _currentJob = null;
                System.Threading.Monitor.Exit(_execLock);
            }
        }

        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            ExecuteNextJob();
        }

        public bool CheckActiveOrPendingTransfer()
        {
            lock (_jobs)
            {
                // Backup, Restore and Synchronisation count as transfers. Both the running job and
                // every queued one are checked.
                return (_currentJob != null && IsTransfert(_currentJob.Kind)) ||
                       _jobs.Any(j => IsTransfert(j.Kind));
            }
        }

        private bool IsTransfert(JobKind kind)
        {
            return kind.In(JobKind.Backup, JobKind.Restore, JobKind.Synchronisation);
        }

        public IJobDescription CurrentJob => _currentJob;

        /// <summary>
        /// Returns an array snapshot of the queue.
        /// </summary>
        public IEnumerable<IJobDescription> PendingJobs => _jobs.ToArray();

        public IEnumerable<IJobDescription> GetPendingJobs(Quartz.JobKey job)
        {
            lock (_jobs)
            {
                // The snapshot is taken inside the lock. The lazy filter then runs on that copy
                // when the caller enumerates it.
                return  PendingJobs.Where(j => j.Key.Equals(job));
            }
        }
    }
}
