using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// Communication lost with the main datastore (networkshare or web service)
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class CommunicationLostFault : BaseFault
    {
    }
}
