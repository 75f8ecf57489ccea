/*
 * Represents one selected or excluded path in a backup selection, with its attribute type, state
 * and filters. Identity rests on ItemPath: equality and hashing use it case-sensitively, while
 * sorting compares it ignoring case. Custom ISerializable methods write and read the same four
 * named values, so any added field must be handled in both.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    [Serializable]
    public class SelectionItem : ISelectionItem, IComparable<ISelectionItem>, IEquatable<ISelectionItem>, ICloneable, ISerializable
    {
        FileAttributeType _type;

        public SelectionItem()
        {

        }

        public SelectionItem(string itemPath, FileAttributeType type)
        {
            ItemPath = itemPath;
            Type = type;
        }

        #region ISelectionItem Members

        public virtual SelectionItemState State { get; set; }

        /// <summary>
        /// Not written to XML, but still carried by binary serialization through GetObjectData.
        /// </summary>
        [XmlIgnore]
        public List<FileFilter> Filters { get; set; }

        public virtual string ItemPath { get; set; }

        public bool Excluded
        {
            get { return State == SelectionItemState.Excluded; }
            // Setting false always yields Selected, replacing any other state the item had.
            set
            {
                if (value)
                {
                    State = SelectionItemState.Excluded;
                }
                else
                {
                    State = SelectionItemState.Selected;
                }
            }
        }

        public override string ToString()
        {
            return (ItemPath != null) ? string.Format("{0} {1} {2}", State, Type, ItemPath) : string.Format("{0} {1}", State, Type);
        }

        #endregion

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // State is stored as an int and cast back on read, so renumbering SelectionItemState
            // members changes the meaning of saved data.
            info.AddValue("State", (int) State);
            info.AddValue("ItemPath", ItemPath);
            info.AddValue("Type", Type);
            info.AddValue("Filters", Filters);
        }

        public SelectionItem(SerializationInfo info, StreamingContext context)
        {
            ItemPath = info.GetString("ItemPath");
            State = (SelectionItemState) info.GetInt32("State");
            Type = (FileAttributeType) info.GetValue("Type", typeof (FileAttributeType));
            Filters = (List<FileFilter>) info.GetValue("Filters", typeof (List<FileFilter>));
        }

        #region Comparable

        /// <summary>
        /// The hash uses ItemPath only, matching Equals; a null path hashes to 17.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            if (ItemPath != null)
                hash = hash*23 + ItemPath.GetHashCode();
            return hash;
        }

        public int CompareTo(ISelectionItem other)
        {
            // Case-insensitive, so C:\A and c:\a sort as equal while Equals reports them
            // different; a null other throws.
            return string.Compare(ItemPath, other.ItemPath, true);
        }

        #endregion

        #region Equatable

        public bool Equals(ISelectionItem other)
        {
            return ItemPath == other.ItemPath;
        }

        public override bool Equals(object obj)
        {
            return obj is ISelectionItem && Equals((ISelectionItem) obj);
        }

        #endregion

        public FileAttributeType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        #region ICloneable Members

        public object Clone()
        {
            // Shallow copy: the clone shares the Filters list.
            return MemberwiseClone();
        }

        #endregion
    }
}
