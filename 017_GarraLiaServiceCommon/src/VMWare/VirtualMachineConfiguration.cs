namespace GarraLia.ServiceCommon.VMWare
{
    public class VirtualMachineConfiguration
    {
    }
}
