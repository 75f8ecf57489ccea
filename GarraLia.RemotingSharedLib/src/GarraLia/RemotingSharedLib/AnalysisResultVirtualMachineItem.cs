using System;
using GarraLia.RemotingSharedLib.Business.DataAccess;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// A virtual machine row of a selection analysis, as sent to the client.
    /// </summary>
    [Serializable]
    public class AnalysisResultVirtualMachineItem
    {
        public AnalysisResultVirtualMachineItem(IAnalyserVirtualMachine virtualMachine)
        {
            Name = virtualMachine.Name;
            Path = virtualMachine.Path;
        }

        public string Name { get; private set; }

        public string Path { get; private set; }
    }
}
