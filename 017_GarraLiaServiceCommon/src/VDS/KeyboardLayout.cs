namespace GarraLia.ServiceCommon.VDS
{
    public class KeyboardLayout
    {
    }
}
