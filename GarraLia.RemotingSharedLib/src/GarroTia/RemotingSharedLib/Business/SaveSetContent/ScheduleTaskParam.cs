using System;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    [Serializable]
    public class ScheduleTaskParam : IScheduleTaskParam
    {
        /// <summary>
        /// Gets or sets the schedule task id.
        /// </summary>
        /// <value>The schedule task id.</value>
        virtual public long TaskId { get; set; }

        /// <summary>
        /// Gets or sets the name of the param.
        /// </summary>
        /// <value>The name of the param.</value>
        virtual public string ParamName { get; set; }

        /// <summary>
        /// Gets or sets the value of the param.
        /// </summary>
        /// <value>Value of the param.</value>
        virtual public string ParamValue { get; set; }

        /// <summary>
        /// Equality uses TaskId and ParamName only; ParamValue is ignored, so two values for the
        /// same name compare equal.
        /// </summary>
        public virtual bool Equals(ScheduleTaskParam other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return other.TaskId == TaskId && Equals(other.ParamName, ParamName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact type, so instances of derived types never compare equal to this
            // one.
            if (obj.GetType() != typeof (ScheduleTaskParam)) return false;
            return Equals((ScheduleTaskParam) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same two fields that Equals uses, so equal parameters always hash
                // alike.
                return (TaskId.GetHashCode()*397) ^ (ParamName != null ? ParamName.GetHashCode() : 0);
            }
        }
    }
}
