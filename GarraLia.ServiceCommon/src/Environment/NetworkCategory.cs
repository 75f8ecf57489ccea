/*
 * Network categories with fixed values 0 to 2.
 */
namespace GarraLia.ServiceCommon.Environment
{
    public enum NetworkCategory
    {
        Public = 0,
        Private = 1,
        Authenticated = 2
    }
}
