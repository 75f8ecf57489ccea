namespace GarraLia.ServiceCommon.VDS
{
    public class PartitionInfo
    {
    }
}
