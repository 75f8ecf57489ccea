namespace GarraLia.ServiceCommon.VDS
{
    public class DiskPackInfo
    {
    }
}
