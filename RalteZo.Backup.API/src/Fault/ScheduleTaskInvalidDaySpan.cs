using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// The specified task span value is invalid, it must be an integer.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class ScheduleTaskInvalidDaySpan : BaseFault
    {
    }
}
