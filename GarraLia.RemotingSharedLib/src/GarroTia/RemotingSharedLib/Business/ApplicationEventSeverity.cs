/*
 * Grades how an application event turned out, from information, success, warning and error to
 * cancellation and maintenance outcomes. Each EnumMember value equals the member name, so the
 * serialized text matches the C# identifier.
 */
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business
{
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
        MaintenanceMode
    }
}
