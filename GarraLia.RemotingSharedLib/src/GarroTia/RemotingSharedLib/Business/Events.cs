/*
 * Declares an empty public class with no members or behavior.
 */
namespace GarroTia.RemotingSharedLib.Business
{
    public class Events
    {
    }

}
