/*
 * Report frequency in which NONE is -1, so default(ReportFrequency) is IMMEDIATE_M rather than
 * NONE.
 */
using System.Resources;
using GarraLia.RemotingSharedLib.Utils;

namespace GarroTia.RemotingSharedLib.Business.UserContent
{
    public enum ReportFrequency
    {

        NONE = -1,

        IMMEDIATE_M = 0,

        WEEKLY_M = 10
    }
}
