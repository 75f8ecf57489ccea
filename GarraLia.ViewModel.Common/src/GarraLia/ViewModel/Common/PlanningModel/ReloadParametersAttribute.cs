using System;

namespace GarraLia.ViewModel.Common.PlanningModel
{
    /// <summary>
    /// Marks a property of a schedule options view model that ScheduleViewModel fills from the
    /// named property of the schedule task being edited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class ReloadParametersAttribute : Attribute
    {
        public ReloadParametersAttribute(string taskPropertyName)
        {
            TaskPropertyName = taskPropertyName;
        }

        public string TaskPropertyName { get; }
    }
}
