/*
 * Kinds of domain membership, with fixed values 0 to 2.
 */
namespace GarraLia.ServiceCommon.Environment
{
    public enum DomainType
    {
        NonDomainNetwork = 0,
        DomainNetwork = 1,
        DomainAuthenticated = 2
    }
}
