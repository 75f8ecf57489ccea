/*
 * Kinds of item a rule applies to: file, folder or virtual machine.
 */
namespace GarroTia.RemotingSharedLib.Business
{
    public enum RuleTarget
    {
        File,
        Folder,
        VirtualMachine
    }
}
