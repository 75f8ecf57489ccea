using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// The specified schedule task does not exist.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class InvalidScheduleTaskIdFault : BaseFault
    {
    }
}
