using System;
using System.Linq;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ViewModel.Common.PlanningModel;
using Xunit;

namespace GarraLia.ViewModel.Common.Tests
{
    public class PlanningTests
    {
        [Theory]
        [InlineData(TaskFrequency.Daily, "1,3,5")]
        [InlineData(TaskFrequency.Weekly, "7")]
        [InlineData(TaskFrequency.Monthly, "D,1,15,32")]
        [InlineData(TaskFrequency.Monthly, "N,5,7")]
        [InlineData(TaskFrequency.Continued, "H,6")]
        [InlineData(TaskFrequency.Continued, "15")]
        public void EditingATask_LoadsItsScheduleIntoTheOptionsAndWritesTheSameScheduleBack(TaskFrequency frequency, string span)
        {
            var task = new ScheduleTask { Frequency = frequency, ScheduleSpan = span, ScheduleTime = new TimeSpan(22, 15, 0) };

            var vm = new ScheduleViewModel(null, task, ScheduleTaskEditMode.Modify);
            Assert.Equal(frequency, vm.SelectedScheduleItem.Frequency);
            Assert.True(vm.SelectedScheduleItem.IsValid);

            var result = vm.ApplyChanges();

            Assert.Same(task, result);
            Assert.Equal(span, result.ScheduleSpan);
            // A continued schedule runs every n hours, so it keeps no time of day.
            Assert.Equal(frequency == TaskFrequency.Continued ? (TimeSpan?)null : new TimeSpan(22, 15, 0), result.ScheduleTime);
        }

        [Fact]
        public void AddingATask_MakesANewTaskFromTheChosenOptions()
        {
            var vm = new ScheduleViewModel(null, null, ScheduleTaskEditMode.Add);
            var weekly = vm.ScheduleItems.OfType<WeeklyOptionsViewModel>().Single();
            vm.SelectedScheduleItem = weekly;
            // Ticking Friday unticks Monday, the default day: a weekly task runs on one day.
            weekly.Days.Single(d => d.DayNumber == 5).IsChecked = true;
            vm.ScheduleTime = new TimeSpan(8, 30, 0);

            IScheduleTask task = vm.ApplyChanges();

            Assert.Equal(TaskFrequency.Weekly, task.Frequency);
            Assert.Equal("5", task.ScheduleSpan);
            Assert.Equal(new TimeSpan(8, 30, 0), task.ScheduleTime);
            Assert.Equal("0 30 8 ? * FRI *", task.CronSchedule);
        }

        [Fact]
        public void DailyOptions_WithNoDayTicked_AreNotValid()
        {
            var daily = new DailyOptionsViewModel();
            Assert.Equal("1,2,3,4,5,6,7", daily.ScheduleSpan);

            foreach (var day in daily.Days)
            {
                day.IsChecked = false;
            }

            Assert.False(daily.IsValid);
        }
    }
}
