using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// The supplied proxy parameter are not valid (e.g. no server name, no port, communication failed, etc...)
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class InvalidProxyParametersFault : BaseFault
    {
    }
}
