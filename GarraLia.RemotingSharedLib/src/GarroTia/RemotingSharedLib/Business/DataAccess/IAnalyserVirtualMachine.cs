/*
 * Describes a virtual machine found during analysis: its id, name and path, plus two capability
 * flags.
 */
namespace GarroTia.RemotingSharedLib.Business.DataAccess
{
    public interface IAnalyserVirtualMachine
    {
        long VirtualMachineId { get; set; }
        string Name { get; set; }
        string Path { get; set; }

        bool IsCBTEnabled { get; set; }
        bool IsToolsInstalled { get; set; }
    }
}
