/*
 * Flags enum giving each weekday its own bit, so days combine with OR; Sunday | Monday is 3.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business
{
    [Flags]
    public enum DaysOfWeek
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    } ;
}
