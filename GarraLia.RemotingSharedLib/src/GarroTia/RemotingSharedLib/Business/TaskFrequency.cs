/*
 * How often a task runs, serialised in lowercase; Continued sits at 3 and is written as
 * "continued".
 */
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business
{
    public enum TaskFrequency
    {
        [EnumMember(Value = "daily")]
        Daily,
        [EnumMember(Value = "weekly")]
        Weekly,
        [EnumMember(Value = "monthly")]
        Monthly,
        [EnumMember(Value = "continued")]
        Continued
    }
}
