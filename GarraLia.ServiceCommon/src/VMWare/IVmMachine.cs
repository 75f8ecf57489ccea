namespace GarraLia.ServiceCommon.VMWare
{
    using System.Collections.Generic;

    /// <summary>
    /// VM objects that can host other VM objects
    /// </summary>
    public interface IVmMachine : IVmObject
    {
        VmToolsStatus ToolsStatus { get; }
        /// <summary>
        /// The only settable member; the other machine properties are read-only.
        /// </summary>
        bool IsChangeBlockTrackingEnabled { get; set; }
        string Uuid { get; }
        IVmWareDisk[] Disks { get; }
        PowerState PowerState { get; }
        IList<string> Files { get; }
    }
}
