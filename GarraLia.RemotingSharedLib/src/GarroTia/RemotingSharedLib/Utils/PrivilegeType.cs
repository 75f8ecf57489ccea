/*
 * Names Windows privileges as an int enum. Each member is spelled like a Windows privilege name,
 * so ToString() gives that text form. The explicit numbers run from 0 to 34 in the members'
 * alphabetical order, and any integer form of a value depends on them, so keep them fixed when
 * adding members.
 */
namespace GarroTia.RemotingSharedLib.Utils
{
    public enum PrivilegeType : int
    {
        /// <summary>
        /// Numbering starts at zero, so an unset PrivilegeType equals SeAssignPrimaryTokenPrivilege
        /// rather than a no-privilege value.
        /// </summary>
        SeAssignPrimaryTokenPrivilege = 0,
        SeAuditPrivilege = 1,
        SeBackupPrivilege = 2,
        SeChangeNotifyPrivilege = 3,
        SeCreateGlobalPrivilege = 4,
        SeCreatePagefilePrivilege = 5,
        SeCreatePermanentPrivilege = 6,
        SeCreateSymbolicLinkPrivilege = 7,
        SeCreateTokenPrivilege = 8,
        SeDebugPrivilege = 9,
        SeEnableDelegationPrivilege = 10,
        SeImpersonatePrivilege = 11,
        SeIncreaseBasePriorityPrivilege = 12,
        SeIncreaseQuotaPrivilege = 13,
        SeIncreaseWorkingSetPrivilege = 14,
        SeLoadDriverPrivilege = 15,
        SeLockMemoryPrivilege = 16,
        SeMachineAccountPrivilege = 17,
        SeManageVolumePrivilege = 18,
        SeProfileSingleProcessPrivilege = 19,
        SeRelabelPrivilege = 20,
        SeRemoteShutdownPrivilege = 21,
        SeRestorePrivilege = 22,
        SeSecurityPrivilege = 23,
        SeShutdownPrivilege = 24,
        SeSyncAgentPrivilege = 25,
        SeSystemEnvironmentPrivilege = 26,
        SeSystemProfilePrivilege = 27,
        SeSystemtimePrivilege = 28,
        SeTakeOwnershipPrivilege = 29,
        SeTcbPrivilege = 30,
        SeTimeZonePrivilege = 31,
        SeTrustedCredManAccessPrivilege = 32,
        SeUndockPrivilege = 33,
        SeUnsolicitedInputPrivilege = 34
    }
}
