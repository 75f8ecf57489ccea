using System.Runtime.Serialization;
using GarraLia.RemotingSharedLib.Utils;

namespace GarraLia.RemotingSharedLib.Business
{
    /// <summary>
    /// EnumMember fixes the serialized text of each value, so renaming a member does not change the
    /// wire form as long as the attribute stays.
    /// </summary>
    public enum ApplicationEventSeverity
    {
        [EnumMember(Value = "Information")]
        Information,
        [EnumMember(Value = "Success")]
        Success,
        [EnumMember(Value = "Warning")]
        Warning,
        [EnumMember(Value = "Error")]
        Error,
        [EnumMember(Value = "NotDone")]
        NotDone,
        [EnumMember(Value = "CancelledAutomatically")]
        CancelledAutomatically,
        [EnumMember(Value = "CancelledByUser")]
        CancelledByUser,
        [EnumMember(Value = "ErrorWithoutSnapshot")]
        ErrorWithoutSnapshot,
        [EnumMember(Value = "MaintenanceMode")]
        MaintenanceMode,
        Alert = 9,
        Cancelled = CancelledByUser,
        Critical = 11,
        Empty = 12,
        Failure = 13,
        Info = Information,
        Notification = 15,
        Paused = 16,
        Question = 17,
        ServiceUnavailable = 18,
    }
}
