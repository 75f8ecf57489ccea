using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// The specified launch time span value is invalid.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class ScheduleTaskInvalidLaunchTime : BaseFault
    {
    }
}
