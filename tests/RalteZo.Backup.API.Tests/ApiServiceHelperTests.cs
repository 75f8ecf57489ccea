using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Exceptions;
using RalteZo.Backup.API.Fault;
using Xunit;
using static RalteZo.Backup.API.ApiServiceHelper;

namespace RalteZo.Backup.API.Tests
{
    public class ApiServiceHelperTests
    {
        [Fact]
        public void A_fault_raised_inside_an_operation_passes_unchanged()
        {
            var fault = CreateFaultException<UnknownSaveSetFault>("unknown");

            Assert.Same(fault, FaultExceptionFromException(fault));
        }

        public static TheoryData<Exception, Type> Exceptions => new TheoryData<Exception, Type>
        {
            { new SuspendedAccountException(), typeof(FaultException<SuspendedAccountFault>) },
            { new CommunicationLostException("lost"), typeof(FaultException<CommunicationLostFault>) },
            { new AggregateException(new CommunicationLostException("lost")), typeof(FaultException<CommunicationLostFault>) },
            { new AuthenticationException(), typeof(FaultException<InvalidCredentialFault>) },
            { new InvalidOperationException("other"), typeof(FaultException) },
        };

        [Theory]
        [MemberData(nameof(Exceptions))]
        public void The_service_exceptions_become_their_faults_and_others_a_general_fault(Exception exception, Type faultType)
        {
            Assert.IsType(faultType, FaultExceptionFromException(exception));
        }

        public static TheoryData<TaskType, int?, string, int, Type> InvalidTasks => new TheoryData<TaskType, int?, string, int, Type>
        {
            { TaskType.Daily, null, "1,2", 7, typeof(ScheduleTaskInvalidLaunchTime) },
            { TaskType.Weekly, 25, "1,2", 7, typeof(ScheduleTaskInvalidLaunchTime) },
            { TaskType.Weekly, 10, "1,8", 7, typeof(ScheduleTaskInvalidDaySpan) },
            { TaskType.Monthly, 10, "N,6,1", 7, typeof(ScheduleTaskInvalidDaySpan) },
            { TaskType.Monthly, 10, "1,15", 7, typeof(ScheduleTaskInvalidDaySpan) },
            { TaskType.Continued, null, "H,x", 7, typeof(ScheduleTaskInvalidDaySpan) },
            { TaskType.Continued, null, "60", 7, typeof(ScheduleTaskInvalidDaySpan) },
            { TaskType.Daily, 10, "1", -1, typeof(ScheduleTaskFault) },
            { (TaskType)9, 10, "1", 7, typeof(ScheduleTaskFault) },
        };

        [Theory]
        [MemberData(nameof(InvalidTasks))]
        public void Validate_refuses_an_invalid_task_with_its_fault(TaskType type, int? hour, string span, int retention, Type faultType)
        {
            var task = new ScheduleTask { Task = type, LaunchTime = hour.HasValue ? TimeSpan.FromHours(hour.Value) : (TimeSpan?)null, ScheduleSpan = span, Retention = retention };

            var fault = Assert.ThrowsAny<FaultException>(() => task.Validate());

            Assert.Equal(typeof(FaultException<>).MakeGenericType(faultType), fault.GetType());
        }

        [Theory]
        [InlineData(TaskType.Daily, "1,2,3,4,5")]
        [InlineData(TaskType.Monthly, "D,1,15,32")]
        [InlineData(TaskType.Monthly, "N,5,7")]
        [InlineData(TaskType.Continued, "H,3")]
        [InlineData(TaskType.Continued, "15")]
        public void A_valid_task_converts_to_a_schedule_the_service_can_run(TaskType type, string span)
        {
            var task = new ScheduleTask { Task = type, LaunchTime = new TimeSpan(2, 30, 0), ScheduleSpan = span, Retention = 3 };

            Assert.True(task.Validate());
            Assert.True(Quartz.CronExpression.IsValidExpression(Convert(task).CronSchedule));
        }

        [Fact]
        public void Convert_round_trip_keeps_the_task_and_a_new_task_gets_an_id()
        {
            var serviceTask = new GarraLia.RemotingSharedLib.Business.SaveSetContent.ScheduleTask
            {
                Frequency = TaskFrequency.Monthly, ScheduleTime = new TimeSpan(22, 15, 0), ScheduleSpan = "D,1,15", MaxSnapshot = 12
            };

            var back = Convert(Convert(serviceTask));

            Assert.Equal(serviceTask.Id, back.Id);
            Assert.Equal(TaskFrequency.Monthly, back.Frequency);
            Assert.Equal(serviceTask.ScheduleTime, back.ScheduleTime);
            Assert.Equal("D,1,15", back.ScheduleSpan);
            Assert.Equal(12, back.MaxSnapshot);
            Assert.NotEqual(Guid.Empty, Convert(new ScheduleTask { Task = TaskType.Daily, ScheduleSpan = "1" }).Id);
        }

        /// <summary>
        /// Day flags sent by a peer in the API's namespace, the one every other contract of the
        /// service uses, are read back.
        /// </summary>
        [Fact]
        public void Day_flags_are_read_in_the_api_contract_namespace()
        {
            var serializer = new DataContractSerializer(typeof(NamedDayFlags));
            var xml = "<NamedDayFlags xmlns=\"http://raltezo.com/backup/api\">Day01_Monday</NamedDayFlags>";

            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                Assert.Equal(NamedDayFlags.Day01_Monday, serializer.ReadObject(reader));
            }
        }
    }
}
