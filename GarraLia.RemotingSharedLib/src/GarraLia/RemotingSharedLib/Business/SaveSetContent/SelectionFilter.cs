/*
 * Pairs a filter string with the path it applies to. Both properties are virtual, so a subclass
 * can override them.
 */
using System;
using System.Xml.Serialization;

namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    [Serializable]
    public class SelectionFilter : ISelectionFilter
    {
        public virtual string Filter { get; set; }
        public virtual string ItemPath { get; set; }
    }
}
