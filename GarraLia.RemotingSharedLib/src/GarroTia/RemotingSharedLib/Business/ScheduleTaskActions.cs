/*
 * Action codes 1 and 2; an unset 0 matches no member.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business
{
    [Obsolete("Utilisé seulement pour la migration de la configuration")]
    public enum ScheduleTaskActions
    {
        Backup = 1,
        Restore = 2
    }
}
