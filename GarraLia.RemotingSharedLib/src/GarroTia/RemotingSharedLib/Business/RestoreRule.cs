/*
 * Rules for replacing local files on restore; ReplaceLocalIfOlder is the zero default.
 */
namespace GarroTia.RemotingSharedLib.Business
{
    public enum RestoreRule
    {
        ReplaceLocalIfOlder,
        AlwaysReplace,
        NeverReplace
    }
}
