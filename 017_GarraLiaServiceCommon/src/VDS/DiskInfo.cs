namespace GarraLia.ServiceCommon.VDS
{
    public class DiskInfo
    {
    }
}
