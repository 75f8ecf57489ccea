/*
 * Kinds of application group: remote SQL Server, VMware hypervisor or standard.
 */
namespace GarroTia.RemotingSharedLib.Business
{
    public enum GroupApplicationType
    {
        RemoteSqlServer,
        VMwareHypervisor,
        Standard
    }
}
