/*
 * Selection state of an item. Each EnumMember value equals the member name, so renaming a member
 * must keep the serialised value.
 */
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business
{
    public enum SelectionItemState
    {
        [EnumMember(Value = "Selected")]
        Selected,
        [EnumMember(Value = "Excluded")]
        Excluded,
        [EnumMember(Value = "Unselected")]
        Unselected,
        [EnumMember(Value = "Partial")]
        Partial
    }
}
