using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// Invalid values supplied to the schedule task. Use with subtypes.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class ScheduleTaskFault : BaseFault
    {
    }
}
