namespace GarraLia.ServiceCommon.VDS
{
    public class InfFileInfo
    {
    }
}
