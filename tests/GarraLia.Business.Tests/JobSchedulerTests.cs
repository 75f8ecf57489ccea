using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using GarraLia.Business.Jobs;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Business;
using Unity;
using Xunit;

namespace GarraLia.Business.Tests
{
    /// <summary>
    /// One class, so its tests run one after another: every JobScheduler shares Quartz's default
    /// scheduler.
    /// </summary>
    [Collection("Quartz")]
    public class JobSchedulerTests
    {
        private static JobScheduler CreateScheduler()
        {
            var container = new UnityContainer();
            container.RegisterInstance(Fake.Of<IServiceSaveSetManager>(new Dictionary<string, Func<object[], object>>
            {
                ["GetSaveSetList"] = a => new List<IServiceSaveSet>()
            }));
            container.RegisterInstance(Fake.Of<IMessage>());
            return container.Resolve<JobScheduler>();
        }

        private static T SaveSet<T>() where T : class => Fake.Of<T>(new Dictionary<string, Func<object[], object>>
        {
            ["get_SaveSetID"] = a => 7L,
            ["get_SaveSetName"] = a => "Documents",
            ["get_BackupOrder"] = a => 1
        });

        [Fact]
        public void Queued_jobs_run_one_at_a_time_and_a_duplicate_key_is_dropped()
        {
            var scheduler = CreateScheduler();
            scheduler.Start();
            try
            {
                var runs = new ConcurrentQueue<string>();
                int running = 0, mostRunning = 0;
                Action Job(string name) => () =>
                {
                    var now = Interlocked.Increment(ref running);
                    if (now > mostRunning) mostRunning = now;
                    Thread.Sleep(200);
                    runs.Enqueue(name);
                    Interlocked.Decrement(ref running);
                };

                var task = Guid.NewGuid();
                scheduler.EnqueueAction(JobKind.Backup, task, "Documents", false, 7, Job("backup"));
                scheduler.EnqueueAction(JobKind.Backup, task, "Documents", false, 7, Job("same backup again"));
                scheduler.EnqueueAction(JobKind.Restore, SharedConstants.ManualTaskId, "Documents", false, 7, Job("restore"));
                Assert.True(scheduler.CheckActiveOrPendingTransfer());

                var watch = Stopwatch.StartNew();
                while ((runs.Count < 2 || scheduler.CheckActiveOrPendingTransfer()) && watch.Elapsed < TimeSpan.FromSeconds(20))
                    Thread.Sleep(100);

                Assert.Equal(new[] { "backup", "restore" }, runs.ToArray());
                Assert.Equal(1, mostRunning);
                Assert.False(scheduler.CheckActiveOrPendingTransfer());
            }
            finally
            {
                scheduler.Stop();
            }
        }

        /// <summary>
        /// A task's trigger follows its schedule: a weekly cron, the last day of the month, and
        /// none at all while the task is suspended.
        /// </summary>
        [Theory]
        [InlineData(TaskFrequency.Weekly, "2 5", false, "2026-03-10 12:00", "2026-03-13 02:30")]
        [InlineData(TaskFrequency.Monthly, "D,32", false, "2026-02-03 12:00", "2026-02-28 02:30")]
        [InlineData(TaskFrequency.Daily, "1 2 3 4 5 6 7", true, "2026-03-10 12:00", null)]
        public void A_task_is_scheduled_from_its_frequency_and_span(TaskFrequency frequency, string span, bool suspended, string after, string expectedLocal)
        {
            var scheduler = CreateScheduler();
            try
            {
                var task = new ScheduleTask
                {
                    Frequency = frequency,
                    ScheduleSpan = span,
                    ScheduleTime = new TimeSpan(2, 30, 0),
                    Suspended = suspended
                };
                var serviceSaveSet = SaveSet<IServiceSaveSet>();
                var fakeTasks = Fake.Of<IServiceSaveSet>(new Dictionary<string, Func<object[], object>>
                {
                    ["get_SaveSetID"] = a => 7L,
                    ["GetScheduleTasks"] = a => new List<IScheduleTask> { task }
                });

                scheduler.RescheduleTask(SaveSet<ISaveSet>(), task);

                var next = scheduler.GetNextFireTimeUTC(serviceSaveSet, task, DateTime.Parse(after));
                if (expectedLocal == null)
                {
                    Assert.Null(next);
                    Assert.Null(scheduler.GetNextBackupFireUTCTime(fakeTasks));
                }
                else
                {
                    Assert.Equal(DateTime.Parse(expectedLocal), next.Value.LocalDateTime);
                    Assert.NotNull(scheduler.GetNextBackupFireUTCTime(fakeTasks));
                }
            }
            finally
            {
                scheduler.Stop();
            }
        }

        /// <summary>Removing the jobs of save set 1 leaves those of save set 10 scheduled.</summary>
        [Fact]
        public void Removing_a_save_set_s_jobs_keeps_the_jobs_of_other_save_sets()
        {
            var scheduler = CreateScheduler();
            try
            {
                var task = new ScheduleTask { Frequency = TaskFrequency.Daily, ScheduleSpan = "1 2 3 4 5 6 7", ScheduleTime = new TimeSpan(2, 30, 0) };
                IServiceSaveSet WithId(long id)
                {
                    var members = new Dictionary<string, Func<object[], object>>
                    {
                        ["get_SaveSetID"] = a => id,
                        ["get_SaveSetName"] = a => "Set" + id,
                        ["GetScheduleTasks"] = a => new List<IScheduleTask> { task }
                    };
                    scheduler.RescheduleTask(Fake.Of<ISaveSet>(members), task);
                    return Fake.Of<IServiceSaveSet>(members);
                }
                var first = WithId(1);
                var tenth = WithId(10);

                scheduler.RemoveSaveSetJobs("1");

                Assert.Null(scheduler.GetNextBackupFireUTCTime(first));
                Assert.NotNull(scheduler.GetNextBackupFireUTCTime(tenth));
            }
            finally
            {
                scheduler.Stop();
            }
        }
    }
}
