namespace GarraLia.ServiceCommon.VDS
{
    public class DriverInfo
    {
    }
}
