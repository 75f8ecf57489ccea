/*
 * Plain serializable record of a virtual machine, holding its id, name and path and two capability
 * flags.
 */
using System;

namespace GarraLia.RemotingSharedLib.Business.DataAccess
{
    [Serializable]
    public class AnalyserVirtualMachine : IAnalyserVirtualMachine
    {
        public long VirtualMachineId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public bool IsCBTEnabled { get; set; }
        public bool IsToolsInstalled { get; set; }
    }
}
