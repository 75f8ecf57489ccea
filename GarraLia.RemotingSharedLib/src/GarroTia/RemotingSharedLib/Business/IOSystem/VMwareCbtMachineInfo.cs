namespace GarroTia.RemotingSharedLib.Business.IOSystem
{
    using System.Collections.Generic;

    /// <summary>
    /// Changed-block tracking state for one VMware machine. The disk list starts empty and is never
    /// null after construction.
    /// </summary>
    public class VMwareCbtMachineInfo
    {
        public VMwareCbtMachineInfo()
        {
            VMwareDiskInfos = new List<VMwareDiskInfo>();
        }

        /// <summary>
        /// CBT machine Info
        /// </summary>
        public string MachineMoRef { get; set; }

        /// <summary>
        /// CBT machine Info
        /// </summary>
        public string CustomAppId { get; set; }

        /// <summary>
        /// CBT disk infos
        /// </summary>
        public List<VMwareDiskInfo> VMwareDiskInfos { get; set; }
    }
}
