using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// Base SOAP Fault.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class BaseFault
    {
    }
}
