using System.Runtime.Serialization;

namespace RalteZo.Backup.API.Fault
{
    /// <summary>
    /// Unrecognized Save Set identifier.
    /// </summary>
    [DataContract(Namespace = Namespaces.FaultDataContract)]
    public class UnknownSaveSetFault : BaseFault
    {
    }
}
