namespace GarraLia.ServiceCommon.VDS
{
    public class PnpDevice
    {
    }
}
