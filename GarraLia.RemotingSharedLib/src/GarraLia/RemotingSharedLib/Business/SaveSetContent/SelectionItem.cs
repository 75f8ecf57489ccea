/*
 * Represents one path in a save-set selection, with its state, its file attribute type and
 * optional filters. Identity depends only on ItemPath: Equals and GetHashCode use it
 * case-sensitively, while CompareTo orders by it without regard to case. GetObjectData and the
 * matching constructor write and read the same four keys, so both must change together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    [Serializable]
    public class SelectionItem : ISelectionItem
    {
        public SelectionItem()
        {
        }

        public SelectionItem(string itemPath, FileAttributeType type)
        {
            this.ItemPath = itemPath;
            this.Type = type;
        }

        public virtual SelectionItemState State { get; set; }

        /// <summary>
        /// Filters is left out of XML output but is written by GetObjectData.
        /// </summary>
        [XmlIgnore]
        public List<FileFilter> Filters { get; set; }

        public virtual string ItemPath { get; set; }

        /// <summary>
        /// Excluded is a view over State. Setting it to false always sets Selected, which replaces
        /// whatever state was there before.
        /// </summary>
        public bool Excluded
        {
            get { return State == SelectionItemState.Excluded; }
            set
            {
                if (value)
                {
                    State = SelectionItemState.Excluded;
                    return;
                }
                State = SelectionItemState.Selected;
            }
        }

        #region ToString()

        public override string ToString()
        {
            if (ItemPath != null)
            {
                return string.Format("{0} {1} {2}", State, Type, ItemPath);
            }
            return string.Format("{0} {1}", State, Type);
        }

        #endregion ToString()

        #region ISerializable Membres

        /// <summary>
        /// State is stored as an int and Type and Filters as objects. The constructor below reads
        /// back exactly these names and types.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("State", (int)State);
            info.AddValue("ItemPath", ItemPath);
            info.AddValue("Type", Type);
            info.AddValue("Filters", Filters);
        }

        /// <summary>
        /// A missing key makes the SerializationInfo getter throw, so older data must contain all
        /// four entries.
        /// </summary>
        public SelectionItem(SerializationInfo info, StreamingContext context)
        {
            ItemPath = info.GetString("ItemPath");
            State = (SelectionItemState)info.GetInt32("State");
            Type = (FileAttributeType)info.GetValue("Type", typeof(FileAttributeType));
            Filters = (List<FileFilter>)info.GetValue("Filters", typeof(List<FileFilter>));
        }

        #endregion ISerializable Membres

        #region Utility

        /// <summary>
        /// Uses only ItemPath, to match Equals. Items with a null path all hash to 17.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 17;
            if (ItemPath != null)
            {
                hash = hash * 23 + ItemPath.GetHashCode();
            }

            return hash;
        }

        #endregion Utility

        #region ISelectionItem Membres

        /// <summary>
        /// The comparison ignores case and follows the current culture. So "C:\A" and "c:\a"
        /// compare as 0 yet are not Equal, which matters if both ordering and equality are used on
        /// the same items.
        /// </summary>
        public int CompareTo(ISelectionItem other)
        {
            return string.Compare(ItemPath, other.ItemPath, true);
        }

        public bool Equals(ISelectionItem other)
        {
            return ItemPath == other.ItemPath;
        }

        public override bool Equals(Object obj)
        {
            return obj is ISelectionItem && Equals((ISelectionItem)obj);
        }

        private FileAttributeType _type;

        public FileAttributeType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// The copy is shallow: the Filters list is shared with the original.
        /// </summary>
        public Object Clone()
        {
            return MemberwiseClone();
        }

        #endregion ISelectionItem Membres
    }
}
