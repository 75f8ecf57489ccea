namespace GarraLia.ServiceCommon.VDS
{
    public class PartitionBootSector
    {
    }
}
