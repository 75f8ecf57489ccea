/*
 * Wraps an action with its kind, Quartz key and fire time, so that SequentialJobProcessor can
 * queue it and expose its progress through IJobDescription.
 */
using System;

using GarraLia.ServiceCommon.Business;
using Quartz;

namespace GarraLia.Business.Jobs
{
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

        public JobKind Kind { get; }

        public JobKey Key { get; }
        public bool IsRunning { get; private set; }
        public bool IsComplete { get; private set; }
        public bool Succeeded { get; private set; }
        public DateTimeOffset? FireTimeUtc { get; }
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// Only sets a flag. The processor skips a canceled job when it dequeues it, but an action
        /// that is already running is not interrupted.
        /// </summary>
        public void Cancel()
        {
            IsCanceled = true;
        }

        /// <summary>
        /// Any exception from the action is caught and leaves Succeeded false. IsComplete is set
        /// and IsRunning is cleared either way.
        /// </summary>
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
}
