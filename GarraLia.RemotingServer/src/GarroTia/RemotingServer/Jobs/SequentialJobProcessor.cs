/*
 * Runs queued job actions one at a time on a one-second timer. Quartz jobs call Enqueue, and each
 * tick dequeues at most one job and runs it synchronously on the timer's thread. _execLock stops a
 * tick that arrives during a long job from starting another one. Nothing runs until Start, and
 * Stop only halts further ticks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTia.Utils.Extensions.Core;
using log4net;
using Quartz;
using System.Timers;

namespace GarroTia.RemotingServer.Jobs
{
    /// <summary>
    /// Wraps a job action with its state flags; Execute swallows any exception from the action and
    /// records it only as Succeeded being false.
    /// </summary>
    internal class SequentialJob : IJobDescription
    {
        private readonly Action _action;

        public SequentialJob(JobKind kind, JobKey key, DateTimeOffset? fireTimeUtc, Action action)
        {
            Kind = kind;
            Key = key;
            _action = action;

            FireTimeUtc = fireTimeUtc;
        }

        public JobKind Kind { get; private set; }
        public JobKey Key { get; private set; }
        public bool IsRunning { get; private set; }
        public bool IsComplete { get; private set; }
        public bool Succeeded { get; private set; }
        public DateTimeOffset? FireTimeUtc { get; }
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// Only sets a flag: the processor drops the job when it dequeues it, and a job already
        /// running is not stopped.
        /// </summary>
        public void Cancel()
        {
            IsCanceled = true;
        }

        internal void Execute()
        {
            try
            {
                IsRunning = true;
                _action();
                Succeeded = true;
            }
            catch
            {
                Succeeded = false;
            }
            finally
            {
                IsComplete = true;
                IsRunning = false;
            }
        }
    }

    public class SequentialJobProcessor
    {
        private readonly Queue<SequentialJob> _jobs;
        private readonly Timer _timer;
        private readonly object _execLock;

        private SequentialJob _currentJob;

        internal SequentialJobProcessor()
        {
            _jobs = new Queue<SequentialJob>();
            _timer = new Timer();
            // Elapsed fires on a thread pool thread every second and keeps firing while a job
            // runs, hence the TryEnter guard in ExecuteNextJob.
            _timer.Interval = 1000;
            _timer.AutoReset = true;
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
        /// Reports whether the timer is ticking, not whether a job is executing.
        /// </summary>
        public bool IsRunning => _timer.Enabled;

        internal void Enqueue(SequentialJob job)
        {
            // Only waiting jobs are compared, so a key whose job is currently running can be
            // queued again.
            lock (_jobs)
            {
                // avoid concurrent jobs
                if (_jobs.All(j => !j.Key.Equals(job.Key)))
                {
                    _jobs.Enqueue(job);
                }
            }
        }

        private void ExecuteNextJob()
        {
            // avoid reentrancy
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
                // Set before the cancel check so CheckActiveOrPendingTransfer sees the job while
                // it runs; the finally block clears it.
                _currentJob = job;
                if (job == null || job.IsCanceled)
                {
                    return;
                }

                if (job.Kind == JobKind.Shutdown)
                {
                    // put 'shutdown job' in last position of the queue (after all other jobs)
                    lock (_jobs)
                    {
                        // Example: with Shutdown then Backup queued, the first tick moves Shutdown
                        // behind Backup, the second runs Backup and the third runs Shutdown. This
                        // re-queue skips Enqueue's key check.
                        if (_jobs.Any(j => j.Kind != JobKind.Shutdown))
                        {
                            _jobs.Enqueue(job);
                            return;
                        }
                    }
                    job.Execute();
                    return;
                }

                job.Execute();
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

        /// <summary>
        /// Check transfers in current job and pending jobs
        /// </summary>
        /// <returns>True if there is an active or pending transfer</returns>
        public bool CheckActiveOrPendingTransfer()
        {
            lock (_jobs)
            {
                return
              (_currentJob != null && IsTransfert(_currentJob.Kind)) ||
              _jobs.Any(j => IsTransfert(j.Kind));
            }
        }

        /// <summary>
        /// Backup, Restore and Sync count as transfers; Update, Shutdown and BreadPolling do not.
        /// </summary>
        private bool IsTransfert(JobKind kind)
        {
            return kind.In(JobKind.Backup, JobKind.Restore, JobKind.Sync);
        }

        public IJobDescription CurrentJob => _currentJob;
        /// <summary>
        /// A copy of the queue taken at the time of the call, head first.
        /// </summary>
        public IEnumerable<IJobDescription> PendingJobs => _jobs.ToArray();

        public IEnumerable<IJobDescription> GetPendingJobs(JobKey job)
        {
            lock (_jobs)
            {
                // PendingJobs copies the queue inside the lock, so the lazy filter later runs on
                // that copy and not on the live queue.
                var jobs = PendingJobs.Where(j => j.Key.Equals(job));
                return jobs;
            }
        }
    }
}
