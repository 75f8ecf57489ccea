using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// One of the argument was badly specified.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class ArgumentOutOfRangeFault : BaseFault
    {
    }
}
