namespace GarraLia.ServiceCommon.VDS
{
    public class VolumeInfo
    {
    }
}
