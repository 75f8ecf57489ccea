/*
 * Reasons for a file deletion. Retention stays but is marked Obsolete.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business
{
    [Serializable]
    public enum FileDeletionReason
    {
        None,
        Exclusion,
        UnSelection,
        [Obsolete]
        Retention
    }
}
