/*
 * Numbers each kind of message exchanged over the connection and gives each one a fixed wire name
 * through EnumMember, which DataContract serialization writes in place of the member name. The
 * numbers and the wire names are independent of each other, so renaming a member leaves its
 * serialized form unchanged, while editing a Value string changes what is sent.
 */
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business
{
    /// <summary>
    /// Enumération des types de messages échangés
    /// </summary>
    public enum CSMessageType
    {
        [EnumMember(Value = "REQUEST_NONE")]
        None                        = 0,
        /// <summary>
        /// Goes out as CS_CONNECT, not RequestStart; RequestStop likewise goes out as CS_DISCONNECT
        /// and None as REQUEST_NONE.
        /// </summary>
        [EnumMember(Value = "CS_CONNECT")]
        RequestStart                = 1,
        [EnumMember(Value = "GET_ROOT_ITEMS")]
        GetRootItems                = 2,
        [EnumMember(Value = "GET_PATH_ITEMS")]
        GetPathItems                = 3,
        [EnumMember(Value = "GET_SELECTION_ITEMS")]
        GetSelectionItems           = 4,
        [EnumMember(Value = "TOGGLE_SELECTION_ITEM")]
        ToggleSelectionItem         = 5,
        [EnumMember(Value = "GET_CREDENTIAL")]
        GetCredential               = 6,
        [EnumMember(Value = "CS_DISCONNECT")]
        RequestStop                 = 7,
        [EnumMember(Value = "ADB_CONNECT_FAILURE")]
        ConnectionFailure           = 8,
        [EnumMember(Value = "INTERNAL_PING")]
        InternalPing                = 9,
        [EnumMember(Value = "ADB_CONNECT")]
        AdbConnect                  = 10,
        /// <summary>
        /// Each request from 2 to 6 has a RETURN_ member exactly nine higher: GetRootItems 2 and
        /// ReturnRootItems 11, through GetCredential 6 and ReturnCredential 15.
        /// </summary>
        [EnumMember(Value = "RETURN_ROOT_ITEMS")]
        ReturnRootItems             = 11,
        [EnumMember(Value = "RETURN_PATH_ITEMS")]
        ReturnPathItems             = 12,
        [EnumMember(Value = "RETURN_SELECTION_ITEMS")]
        ReturnSelectionItems        = 13,
        [EnumMember(Value = "RETURN_TOGGLE_SELECTION_ITEM")]
        ReturnToggleSelectionItem   = 14,
        [EnumMember(Value = "RETURN_CREDENTIAL")]
        ReturnCredential            = 15,
        [EnumMember(Value = "GOOD_CREDENTIAL")]
        GoodCredential              = 16,
        [EnumMember(Value = "BAD_CREDENTIAL")]
        BadCredential               = 17,
        [EnumMember(Value = "ADB_DISCONNECT")]
        AdbDisconnect               = 18,
        [EnumMember(Value = "INTERNAL_PONG")]
        InternalPong                = 19,
    }
}
