namespace GarraLia.ServiceCommon.VDS
{
    public class ExtentInfo
    {
    }
}
