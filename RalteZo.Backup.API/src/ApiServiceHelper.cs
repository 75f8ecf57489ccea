using System;
using System.Linq;
using System.ServiceModel;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.Utils.Extensions.Core;
using RalteZo.Backup.API.Fault;

namespace RalteZo.Backup.API
{
    /// <summary>
    /// Faults and conversions shared by the API implementation.
    /// </summary>
    public static class ApiServiceHelper
    {
        public static FaultException<TFault> CreateFaultException<TFault>(string message) where TFault : BaseFault, new()
        {
            return new FaultException<TFault>(new TFault(), new FaultReason(message ?? String.Empty));
        }

        /// <summary>
        /// A fault already raised passes unchanged; the service's exceptions that have a fault of
        /// their own become that fault; anything else becomes a general fault.
        /// </summary>
        public static FaultException FaultExceptionFromException(Exception e)
        {
            var faultException = e as FaultException;
            if (faultException != null)
            {
                return faultException;
            }
            if (e.IsCausedBy<SuspendedAccountException>())
            {
                return CreateFaultException<SuspendedAccountFault>(e.Message);
            }
            if (e.IsCausedBy<CommunicationLostException>())
            {
                return CreateFaultException<CommunicationLostFault>(e.Message);
            }
            if (e.IsCausedBy<AuthenticationException>())
            {
                return CreateFaultException<InvalidCredentialFault>(e.Message);
            }
            return new FaultException(e.Message);
        }

        public static ScheduleTask Convert(IScheduleTask task)
        {
            return new ScheduleTask
            {
                Id = task.Id,
                Task = (TaskType)task.Frequency,
                LaunchTime = task.ScheduleTime,
                ScheduleSpan = task.ScheduleSpan,
                Retention = task.MaxSnapshot
            };
        }

        /// <summary>
        /// A task the client created has no Id yet and keeps the new one given here.
        /// </summary>
        public static IScheduleTask Convert(ScheduleTask task)
        {
            var result = new GarraLia.RemotingSharedLib.Business.SaveSetContent.ScheduleTask
            {
                Frequency = (TaskFrequency)task.Task,
                ScheduleTime = task.LaunchTime,
                ScheduleSpan = task.ScheduleSpan,
                MaxSnapshot = task.Retention
            };
            if (task.Id != Guid.Empty)
            {
                result.Id = task.Id;
            }
            return result;
        }

        /// <summary>
        /// Checks a task against the span forms the schedule understands: Daily/Weekly "1,2,5"
        /// (days 1-7), Monthly "D,1,15" (days 1-31, 32 the last day) or "N,week,weekday" (week 1-5,
        /// weekday 1-7), Continued "H,hours" (1-23) or a minute count (1-59), the increments a cron
        /// schedule takes. Throws the ScheduleTask faults.
        /// </summary>
        public static bool Validate(this ScheduleTask task)
        {
            if (task == null || !Enum.IsDefined(typeof(TaskType), task.Task) || task.Retention < 0)
            {
                throw CreateFaultException<ScheduleTaskFault>(String.Empty);
            }

            if (task.Task != TaskType.Continued &&
                (!task.LaunchTime.HasValue || task.LaunchTime.Value < TimeSpan.Zero || task.LaunchTime.Value >= TimeSpan.FromDays(1)))
            {
                throw CreateFaultException<ScheduleTaskInvalidLaunchTime>(String.Empty);
            }

            var values = (task.ScheduleSpan ?? String.Empty).Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            bool valid;
            switch (task.Task)
            {
                case TaskType.Monthly:
                    valid = values.Length > 1 &&
                            (values[0] == "D" && AllInRange(values.Skip(1).ToArray(), 1, 32) ||
                             values[0] == "N" && values.Length == 3 && AllInRange(new[] { values[1] }, 1, 5) && AllInRange(new[] { values[2] }, 1, 7));
                    break;
                case TaskType.Continued:
                    valid = values.Length == 2 && values[0] == "H"
                        ? AllInRange(new[] { values[1] }, 1, 23)
                        : values.Length == 1 && AllInRange(values, 1, 59);
                    break;
                default:
                    valid = values.Length > 0 && AllInRange(values, 1, 7);
                    break;
            }

            if (!valid)
            {
                throw CreateFaultException<ScheduleTaskInvalidDaySpan>(String.Empty);
            }
            return true;
        }

        private static bool AllInRange(string[] values, int min, int max)
        {
            return values.All(v => Int32.TryParse(v, out var value) && value >= min && value <= max);
        }
    }
}
