using System;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    /// <summary>
    /// A plain export copy of a schedule task parameter, without the equality rules of
    /// ScheduleTaskParam.
    /// </summary>
    [Serializable]
    public class ExportScheduleTaskParam
    {
        /// <summary>
        /// Gets or sets the schedule task id.
        /// </summary>
        /// <value>The schedule task id.</value>
        public long TaskId { get; set; }

        /// <summary>
        /// Gets or sets the name of the param.
        /// </summary>
        /// <value>The name of the param.</value>
        public string ParamName { get; set; }

        /// <summary>
        /// Gets or sets the value of the param.
        /// </summary>
        /// <value>Value of the param.</value>
        public string ParamValue { get; set; }
    }

}
