/*
 * Old frequency values with implicit numbers, from None at 0 to Custom at 8, so the member order
 * must stay fixed.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business
{
    [Obsolete("Utilisé seulement pour la migration de la configuration")]
    public enum ScheduleTaskFrequency
    {
        None,
        Manual,
        Daily,
        Weekly,
        Monthly,
        OnComputerStart,
        OneOff,
        AfterFileChange,
        Custom
    }
}
