/*
 * Plain serializable virtual machine record for analysis results, holding an id, a name, a path
 * and two capability flags.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business.DataAccess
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
